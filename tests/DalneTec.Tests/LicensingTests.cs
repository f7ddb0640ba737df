using DalneTec.Common.Licensing;
using Xunit;

namespace DalneTec.Tests;

/// <summary>
/// No licence or purchase code that passes the checks is made here.
/// </summary>
public class LicensingTests
{
    [Theory]
    [InlineData(null)]
    [InlineData("")]
    [InlineData("002-00000201-1")] // the check digits are not the serial mod 512
    [InlineData("001-00000201-2")] // only version 1 codes are read
    [InlineData("001-0000020G-1")] // the serial is not hexadecimal
    [InlineData("001-0000201-1")] // one digit short
    public void AWrongOrMissingPurchaseCodeIsRefused(string code)
    {
        Assert.False(new PurchaseCode(code).IsValid());
    }

    [Fact]
    public void ThePurchaseCodeIsReadWithoutItsDashes()
    {
        Assert.Equal("002000002011", new PurchaseCode("002-00000201-1").Code);
    }

    [Fact]
    public void LicenceTextIsReadInBase32BlocksAndMalformedTextIsRefused()
    {
        var bytes = new byte[] { 1, 2, 3, 250, 0, 0, 0, 0, 9 };

        var text = BaseConverter.ToBase32(bytes);

        Assert.Equal(26, text.Length);
        Assert.Equal(bytes, BaseConverter.FromBase32(text)[..bytes.Length]);
        Assert.Throws<InvalidLicenseException>(() => BaseConverter.FromBase32(text[..12]));
        Assert.Throws<InvalidLicenseException>(() => BaseConverter.FromBase32(text[..12] + "#"));
    }

    [Fact]
    public void ALicenceKeyThatCannotBeDecryptedAndNoTrialAreRefused()
    {
        var unpacker = new DalneTec.Common.Unpacker(ProductCode.SpotPro_1);

        Assert.Throws<InvalidLicenseException>(() => unpacker.Unpack(null, BaseConverter.ToBase32(new byte[40])));
        Assert.Throws<InvalidLicenseException>(() => new DalneTec.Common.Settings.TrialStore(ProductCode.SpotPro_1).Validate());
    }
}
