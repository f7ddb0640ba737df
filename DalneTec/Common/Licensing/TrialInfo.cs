/*
 * Read-only holder for a trial's expiry date, created only inside the assembly.
 */
using System;

namespace DalneTec.Common.Licensing
{
    public sealed class TrialInfo
    {
        internal TrialInfo(DateTime expiryDate)
        {
            ExpiryDate = expiryDate;
        }

        public DateTime ExpiryDate { get; private set; }
    }
}
