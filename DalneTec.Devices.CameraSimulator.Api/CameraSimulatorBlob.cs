using System.Runtime.InteropServices;

namespace  DalneTec.Devices.CameraSimulator.Api
{
    #pragma warning disable

    public partial class CameraSimulatorBlob
    {
        public const string DeviceFirmwareString = "Sim_2.1";
        private const uint HeaderFlag = 0xAA55FFAA;
        private const uint FooterFlag = 0x55FFAA55;

        /// <summary>
        /// Sequential layout with 4-byte packing is what gets sent to the client, so keep it
        /// matching the reader's layout.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        private unsafe struct BlobStruct
        {
            public uint HeaderWord;

            public fixed char CameraType[16];

            public fixed char CameraLabel[1];


            public fixed char DeviceFirmware[16];

            public fixed char CalLabel1[128];

            public fixed char CalLabel2[128]; // null terminatd string

            public byte FrameDataType;
            /// <summary>
            /// Stored as thousandths, for example 950 means 0.950.
            /// </summary>
            public ushort WindowsTransmission; // xfer/1000
            public ushort FrameWidth;
            public ushort FrameHeight;

            public float BackgroundTemp;
            public float CameraAmbient;

            public double Emissivity;
            public double FrameRate;

            public int ackCode;

            public float CameraMinTemp;
            public float CameraMaxTemp;
            public uint FooterWord;
        }

        /// <summary>
        /// Width and height are only set by the sizing constructor or by PopulateFromBlob.
        /// </summary>
        public int FrameWidth {  get { return _blobData.FrameWidth; } }
        public int FrameHeight { get {  return _blobData.FrameHeight; } }

        BlobStruct _blobData;
        bool _repopulateNeeded = false;

        #region public properties


        string _cameraType;
        public string CameraType 
        {
            get { return _cameraType; }
            set 
            {
                _cameraType = value;
                // Strings live outside the struct, so the flag makes the next GetDataBlob rebuild
                // the struct before copying.
                _repopulateNeeded = true;
            }
        }

        string _calLabel1;
        public string CalLabel1
        {
            get { return _calLabel1; }
            set
            {
                _calLabel1 = value;
                _repopulateNeeded = true;
            }
        }

        string _calLabel2;
        public string CalLabel2
        {
            get { return _calLabel2; }
            set
            {
                _calLabel2 = value;
                _repopulateNeeded = true;
            }
        }        
        /// <summary>
        /// The ack code constantly increments, and must be matched by the client so that
        /// the server knows its connection is current.
        /// </summary>
        public int AckCode
        {
            get { return _blobData.ackCode; }
        }

        /// <summary>
        /// The windows transmission factor, in Temp units of 0.001. ie 1.000
        /// </summary>
        public ushort WindowsTransmission
        {
            get { return _blobData.WindowsTransmission; }
            set { _blobData.WindowsTransmission = value; }
        }


        /// <summary>
        /// The desired frame rate during streaming
        /// units of bms
        /// </summary>
        public double FrameRate
        {
            get { return _blobData.FrameRate; }
            set { _blobData.FrameRate = value; }
        }

        /// <summary>
        /// Background tempurature in degrees C
        /// </summary>
        public float BackgroundTemp
        {
            get { return _blobData.BackgroundTemp; }
            set { _blobData.BackgroundTemp = value; }
        }

        /// <summary>
        /// Camera temp in degrees C.
        /// </summary>
        public float CameraAmbient
        {
            get { return _blobData.CameraAmbient; }
            set { _blobData.CameraAmbient = value; }
        }

        public double Emissivity
        {
            get { return _blobData.Emissivity; }
            set { _blobData.Emissivity = value; }
        }

        public byte FrameDataType
        {
            get { return _blobData.FrameDataType; }
            set { _blobData.FrameDataType = value; }
        }

        public float CameraMinTemp
        {
            get { return _blobData.CameraMinTemp; }
            set { _blobData.CameraMinTemp = value; }
        }
        public float CameraMaxTemp
        {
            get { return _blobData.CameraMaxTemp; }
            set { _blobData.CameraMaxTemp = value; }
        }
        #endregion

        #region public methods
        /// <summary>
        /// Create an object to share camera data with the app. In the App, the constructor isn't specified. 
        /// The USB rev supports serverside update of camera settings. In this case the server has to write the
        /// blob that it sends through - these are updated the frameDataBufferLock, so must be sync'd in the app
        /// as well.
        /// </summary>
        /// <param name="frameWidth"></param>
        /// <param name="frameHeight"></param>
        public CameraSimulatorBlob(ushort frameWidth, ushort frameHeight)
        {

            InitStruct(frameWidth, frameHeight);


        }

        public CameraSimulatorBlob()
        {
            // Header and footer stay zero here, so a blob sent before PopulateFromBlob carries no
            // valid flags.
            _blobData = new BlobStruct();
        }

        #endregion

        #region private methods

        /// <summary>
        /// new string(char*) stops at the first null char in each buffer.
        /// </summary>
        private void PopulateFieldsFromStruct()
        {
            unsafe
            {
                fixed ( char* pD = _blobData.CalLabel1) 
                {
                    _calLabel1 = new string(pD);
                }

                fixed (char *p1 = _blobData.CalLabel2)
                {
                    _calLabel2 = new string(p1);
                }

                fixed (char *p2 = _blobData.CameraType) {
                    _cameraType = new string(p2);
                }
            }
        }
        private void InitStruct(ushort frameWidth, ushort frameHeight)
        {
            _blobData = new BlobStruct();

            _blobData = new BlobStruct();
            _blobData.HeaderWord = HeaderFlag;
            _blobData.FooterWord = FooterFlag;
            _blobData.FrameWidth = frameWidth;
            _blobData.FrameHeight = frameHeight;

            // The cast keeps only the low 32 bits of the tick count, so the starting code can be
            // negative.
            _blobData.ackCode = (int)System.DateTime.Now.Ticks;
 


        }

        /// <summary>
        /// Copy the blob data
        /// </summary>
        /// <param name="blob"></param>

        public void GetDataBlob(ref byte[] blob)
        {
            // Populate struct only at server, if things have changed to mirror other fields
            if (_repopulateNeeded)
            {
                PopulateStructFromFields();
                _repopulateNeeded = false;
            }

            // a sim that updates each read initiated by client data request:
            _blobData.ackCode++;

            unsafe
            {
                // The caller's buffer is reused when it is exactly the struct size; otherwise it
                // is replaced, which is why blob is passed by ref.
                if (blob == null || blob.Length != sizeof(BlobStruct))
                {
                    blob = new byte[sizeof(BlobStruct)];
                }
                // The whole struct is copied byte for byte, so field order, Pack = 4 and the fixed
                // char lengths (two bytes per char) define the wire layout on both ends. Changing
                // any of them changes sizeof(BlobStruct).
                fixed (void* pData = &_blobData)
                fixed (void* pBlob = &blob[0])
                {
                    System.Buffer.MemoryCopy(pData, pBlob, blob.Length, blob.Length);
                }
            }
        }

        public bool PopulateFromBlob(byte[] blob)
        {
            if (blob == null) return false;

            unsafe
            {
                // Longer buffers are accepted, and only the first sizeof(BlobStruct) bytes are
                // read.
                if (blob.Length < sizeof(BlobStruct)) return false;

                fixed (void *pData  = &_blobData)
                fixed (void* pBlob = &blob[0])
                {
                    System.Buffer.MemoryCopy(pBlob, pData, sizeof(BlobStruct), sizeof(BlobStruct));
                }
            }

            // The struct has already been overwritten at this point. On a flag mismatch the copied
            // bytes stay, and the cached strings keep their old values.
            if (_blobData.HeaderWord == HeaderFlag &&
                _blobData.FooterWord == FooterFlag)
            {
                PopulateFieldsFromStruct();
                return true;
            }

            // Set these header/footer so that if this is used for storing
            // calibration data, 0 bytes are overwritten by the calibration template
            // header/footer. In an emebedded app, the client will check these
            // and populate defaults.
            _blobData.HeaderWord = CameraSimulatorBlob.HeaderFlag;
            _blobData.FooterWord = CameraSimulatorBlob.FooterFlag;
            return false;
        }
        #endregion
    }
}
