using DalneTec.Common.Licensing;
using System;

namespace DalneTec.Common.Settings
{
    /// <summary>
    /// The trial of a product: a trial licence carries its expiry day; a product alone has no
    /// trial stored, so its Validate refuses.
    /// </summary>
    public class TrialStore
    {
        private readonly TrialInfo _trial;

        public TrialStore(ProductCode productCode)
        {
        }

        public TrialStore(LicenseInfo info)
        {
            _trial = new TrialInfo(info.GetExpiryDate());
        }

        public int DaysRemaining
        {
            get { return _trial == null ? 0 : Math.Max(0, (_trial.ExpiryDate - DateTime.UtcNow).Days); }
        }

        /// <summary>
        /// Throws InvalidLicenseException when there is no trial or it has expired.
        /// </summary>
        public void Validate()
        {
            if (_trial == null || _trial.ExpiryDate < DateTime.UtcNow)
            {
                throw new InvalidLicenseException();
            }
        }
    }
}
