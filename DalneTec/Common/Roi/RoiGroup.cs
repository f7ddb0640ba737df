namespace DalneTec.Common.Roi
{
    /// <summary>
    /// A named group of regions that are shown or hidden together (IsEnabled).
    /// </summary>
    public class RoiGroup
    {
        private bool _isEnabled = true;

        /// <summary>
        /// Raised with the group and its new state when IsEnabled changes.
        /// </summary>
        public event Action<RoiGroup, bool> IsEnabledChanged;

        public string Name { get; set; }
        public string GroupId { get; set; }
        public List<AvailableRois> AvailableRoisList { get; set; } = new List<AvailableRois>();

        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                if (_isEnabled != value)
                {
                    _isEnabled = value;
                    IsEnabledChanged?.Invoke(this, value);
                }
            }
        }
    }
}
