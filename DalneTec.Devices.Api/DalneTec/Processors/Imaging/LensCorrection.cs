using System;
using System.Linq;
using OpenCvSharp;

namespace DalneTec.Processors.Imaging
{
    /// <summary>
    /// Provides lens distortion correction for camera images using OpenCV
    /// </summary>
    public class LensCorrection : IDisposable
    {
        private Mat _cameraMatrix;
        private Mat _distortionCoefficients;
        private Mat _map1;
        private Mat _map2;
        
        private bool _isInitialized;
        private int _imageWidth;
        private int _imageHeight;

        /// <summary>
        /// Gets whether the correction has been initialized
        /// </summary>
        public bool IsReady => _isInitialized;

        /// <summary>
        /// Initializes the lens correction with the given parameters
        /// </summary>
        /// <param name="lensFactors">Array containing [k1, k2, k3] distortion coefficients</param>
        /// <param name="width">Image width in pixels</param>
        /// <param name="height">Image height in pixels</param>
        /// <param name="focalLen">Focal length</param>
        public void Initialize(float[] lensFactors, int width, int height, float focalLen)
        {
            if (width < 1) throw new ArgumentException("Width must be greater than 0", nameof(width));
            if (height < 1) throw new ArgumentException("Height must be greater than 0", nameof(height));
            if (lensFactors == null) throw new ArgumentNullException(nameof(lensFactors));
            if (lensFactors.Length != 3) throw new ArgumentException("Lens factors must contain three elements", nameof(lensFactors));
            // A zero focal length would make the camera matrix singular and the map computation
            // meaningless.
            if (focalLen == 0) throw new ArgumentException("Focal length cannot be zero", nameof(focalLen));

            // Dispose existing resources
            _map1?.Dispose();
            _map2?.Dispose();
            _cameraMatrix?.Dispose();
            _distortionCoefficients?.Dispose();

            _imageWidth = width;
            _imageHeight = height;

            // Create camera matrix (3x3)
            _cameraMatrix = new Mat(3, 3, MatType.CV_32F);
            _cameraMatrix.Set(0, 0, focalLen);     // fx
            _cameraMatrix.Set(0, 1, 0f);           // skew
            // The optical centre is taken as the exact image centre, e.g. 640 x 480 gives cx 320
            // and cy 240.
            _cameraMatrix.Set(0, 2, width / 2f);   // cx
            _cameraMatrix.Set(1, 0, 0f);           // 0
            _cameraMatrix.Set(1, 1, focalLen);     // fy
            _cameraMatrix.Set(1, 2, height / 2f);  // cy
            _cameraMatrix.Set(2, 0, 0f);           // 0
            _cameraMatrix.Set(2, 1, 0f);           // 0
            _cameraMatrix.Set(2, 2, 1f);           // 1

            // Create distortion coefficients (k1, k2, p1, p2, k3)
            _distortionCoefficients = new Mat(1, 5, MatType.CV_32F);
            _distortionCoefficients.Set(0, 0, lensFactors[0]); // k1
            _distortionCoefficients.Set(0, 1, lensFactors[1]); // k2
            // Tangential terms are forced to zero, so only radial distortion from the three
            // supplied factors is corrected.
            _distortionCoefficients.Set(0, 2, 0f);             // p1
            _distortionCoefficients.Set(0, 3, 0f);             // p2
            _distortionCoefficients.Set(0, 4, lensFactors[2]); // k3

            // Create rectification maps
            _map1 = new Mat();
            _map2 = new Mat();

            // Identity rectification transform
            var newCameraMatrix = new Mat(3, 3, MatType.CV_64F);
            newCameraMatrix.SetIdentity();

            // Initialize undistort maps
            Cv2.InitUndistortRectifyMap(
                _cameraMatrix,
                _distortionCoefficients,
                newCameraMatrix,
                _cameraMatrix,
                new OpenCvSharp.Size(width, height),
                MatType.CV_16SC2,
                _map1,
                _map2);

            // The maps are only trusted when OpenCV produced them at the requested size, so a
            // failed or partial map build leaves IsReady false.
            _isInitialized = _map1.Rows == height && _map1.Cols == width;
        }

        /// <summary>
        /// Applies lens distortion correction to the input image
        /// </summary>
        /// <param name="input">Input image data</param>
        /// <param name="width">Expected input image width</param>
        /// <param name="height">Expected input image height</param>
        /// <param name="output">Output buffer for corrected image</param>
        /// <returns>True if correction was applied successfully</returns>
        public bool Undistort(ushort[] input, int width, int height, ushort[] output)
        {
            if (!_isInitialized) return false;
            if (input == null || output == null) return false;
            if (input.Length != output.Length) return false;
            if (width != _imageWidth || height != _imageHeight) return false;
            // Width and height must match the size the maps were built for, and each buffer must
            // hold exactly width * height 16-bit pixels, e.g. 640 x 480 needs 307200 elements.
            if (input.Length != width * height) return false;

            // Both arrays stay pinned for the whole remap because the Mats wrap their memory
            // without copying; freeing earlier would let the GC move the buffers under OpenCV.
            var inputHandle = System.Runtime.InteropServices.GCHandle.Alloc(input, System.Runtime.InteropServices.GCHandleType.Pinned);
            var outputHandle = System.Runtime.InteropServices.GCHandle.Alloc(output, System.Runtime.InteropServices.GCHandleType.Pinned);

            try
            {
                using (Mat src = Mat.FromPixelData(height, width, MatType.CV_16UC1, inputHandle.AddrOfPinnedObject()))
                using (Mat dst = Mat.FromPixelData(height, width, MatType.CV_16UC1, outputHandle.AddrOfPinnedObject()))
                {
                    // Remap writes straight into the pinned output array; pixels whose source
                    // falls outside the image get the constant border value, zero by default.
                    Cv2.Remap(src, dst, _map1, _map2, InterpolationFlags.Linear, BorderTypes.Constant);
                }

                var inputMax = input.Max();
                var outputMax = output.Max();

                return true;
            }
            finally
            {
                // Handles are freed in finally so the arrays are unpinned even when Remap throws.
                inputHandle.Free();
                outputHandle.Free();
            }
        }

        /// <summary>
        /// Releases all resources used by the LensCorrection
        /// </summary>
        public void Dispose()
        {
            _cameraMatrix?.Dispose();
            _distortionCoefficients?.Dispose();
            _map1?.Dispose();
            _map2?.Dispose();

            _cameraMatrix = null;
            _distortionCoefficients = null;
            _map1 = null;
            _map2 = null;
            _isInitialized = false;
        }
    }
} 
