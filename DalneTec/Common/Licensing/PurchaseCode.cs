/*
 * Parses a purchase code and keeps a nonzero Serial only when the code passes a format check, and
 * IsValid just tests that Serial. Setting Code strips hyphens and reruns the check. A null or
 * whitespace value is ignored and leaves the previous code and Serial in place.
 */
using System;
using System.Text;

namespace DalneTec.Common.Licensing
{
    public sealed class PurchaseCode
    {
        private string _code;

        public PurchaseCode() : this(string.Empty) { }
        public PurchaseCode(string code)
        {
            Serial = 0;
            this.Code = code;
        }

        public PurchaseCode(byte[] bytes)
        {
            Serial = 0;
            this.Code = Encoding.ASCII.GetString(bytes);
        }

        public String Code
        {
            get { return _code; }
            set
            {
                if (!string.IsNullOrWhiteSpace(value))
                {
                    _code = value.Replace("-", "");
                    SetSerial();
                }
            }
        }

        internal UInt32 Serial
        {
            get; private set;
        }

        public bool IsValid()
        {
            return Serial != 0;
        }

        internal byte[] GetBytes()
        {
            return Encoding.ASCII.GetBytes(_code);
        }
        private void SetSerial()
        {
            // Serial is cleared first, so a code that fails any check below leaves the object
            // invalid.
            Serial = 0;    //reset to 0;

            if (_code.Length != 12)
                return;

            // The 12 chars are 3 hex digits of check code, 8 hex digits of serial and 1 version
            // digit. Example: "001000002011" has serial 0x201 = 513, and 513 % 512 = 1 matches
            // check 0x001, so Serial becomes 513.
            string sCode = _code.Substring(0, 3);
            string sSerial = _code.Substring(3, 8);
            string sVersion = _code.Substring(11, 1);
            
            if (Int32.TryParse(sVersion, out int version))
            {
                if (version != 1)
                    return;         //just validate code version 1

                if (UInt32.TryParse(sSerial, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out uint serial)
                    && UInt32.TryParse(sCode, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out uint code))
                {
                    if (serial % 512 == code)
                    {
                        Serial = serial;
                    }
                }
            }
        }
    }
}
