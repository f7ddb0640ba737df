using System;
using System.Linq;
using Telerik.Windows.Controls.MaskedInput.Tokens;

namespace DalneTec.UI.Wpf.Views;

/// <summary>
/// Accept all letter and number for the $ token.
/// </summary>
public class CompanyCodeToken : ITokenValidationRule
{
    public char Token
    {
        get
        {
            // Mask positions written as $ are checked by this rule.
            return '$';
        }
    }

    public TokenTypes Type
    {
        get
        {
            return TokenTypes.AlphaNumeric;
        }
    }

    /// <summary>
    /// Only ASCII digits and letters are listed. Accented and other Unicode letters are rejected
    /// even though Type is AlphaNumeric.
    /// </summary>
    private string _validChars = "0123456789abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";

    public string ValidChars
    {
        get
        {
            return this._validChars;
        }
    }

    /// <summary>
    /// False mean accept empty as input
    /// True mean can't accept empty
    /// </summary>
    public bool IsRequired
    {
        get
        {
            return false;
        }
    }

    /// <summary>
    /// True is character is valid else False
    /// </summary>
    public bool IsValid(char character)
    {
        // The search is case-sensitive, so both letter cases are listed explicitly.
        return this._validChars.Contains(character);
    }
}
