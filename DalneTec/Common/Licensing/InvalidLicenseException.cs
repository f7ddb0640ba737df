/*
 * Parameterless exception that BaseConverter throws for license text it cannot decode.
 */
using System;

namespace DalneTec.Common.Licensing
{
    public class InvalidLicenseException : Exception
    {
        public InvalidLicenseException()
        {

        }

    }
}
