/*
 * Builds 3x3 perspective (homography) matrices from four corner correspondences and applies them
 * to raw pixel buffers. Calls are expected in this order: Initialize sets the sizes,
 * AssignMappingCoordinates stores the point sets, CreateImageTransformMatrix and
 * CreateMaskTransformMatrix compute and cache the matrices, and PerformTransform and
 * PerformMaskTransform warp buffers with the cached matrices. Image and mask share the same output
 * points and output size, so both are warped into the same target frame. Every stage returns early
 * or returns null when its inputs are missing, rather than throwing.
 */
using System;
using System.Drawing;

using DalneTec.Common.TemperatureProcessing;

using OpenCvSharp;
using DalneTec.Common;


namespace Applications.Glass
{
    /// <summary>
    /// Holds the sizes, point sets and matrices between calls; the class owns the matrices and
    /// releases the previous one when a new one is created.
    /// </summary>
    public class CreateTransformMatrix
    {
        //Image specific resolution
        int _inputImageWidth;
        int _inputImageHeight;
        int _outputTransformedWidth;
        int _outputTransformedHeight;

        int _inputMaskWidth;
        int _inputMaskHeight;

        /// <summary>
        /// Shared target corners for both the image and the mask transforms.
        /// </summary>
        PointF[] _outputImageMappingPoints;
        PointF[] _inputImageMappingPoints;
        PointF[] _inputMaskMappingPoints;

        Mat _transformedMatrix;
        Mat _transformedMaskMatrix;
        /// <summary>
        /// Inverse of the image matrix, for mapping output coordinates back to input coordinates;
        /// it is set only by CreateImageTransformMatrix.
        /// </summary>
        Mat _reverseTransformedMatrix;

        public CreateTransformMatrix() { }

        /// <summary>
        /// Sizes are only stored; a zero width or height later makes the transform and matrix
        /// methods return early.
        /// </summary>
        public void Initialize(int inputWidth, int inputHeight, int outputWidth, int outputHeight, int maskWidth, int maskHeight)
        {
            _inputImageWidth = inputWidth;
            _inputImageHeight = inputHeight;
            _outputTransformedWidth = outputWidth;
            _outputTransformedHeight = outputHeight;

            _inputMaskWidth = maskWidth;
            _inputMaskHeight = maskHeight;

        }

        /// <summary>
        /// Keeps the arrays by reference, so changes the caller makes to them afterwards are seen
        /// by the next Create call.
        /// </summary>
        public void AssignMappingCoordinates(PointF[] inputImagePoints, PointF[] outputImagePoints, PointF[] inputMaskPoints)
        {
            //Only if we have Four points
            if (inputImagePoints.Length != 4 || outputImagePoints.Length != 4 || inputMaskPoints.Length != 4)
            {
                // If any set does not hold exactly four points, all three stored sets stay as they
                // were, and the caller is not told.
                return;
            }
            _inputImageMappingPoints = inputImagePoints;
            _outputImageMappingPoints = outputImagePoints;
            _inputMaskMappingPoints = inputMaskPoints;

            return;
        }

        public Mat TransformedMatrix => _transformedMatrix;
        public Mat TransformedMaskMatrix => _transformedMaskMatrix;
        public Mat ReverseTransformedMatrix => _reverseTransformedMatrix;

        /// <summary>
        /// Warps the input buffer straight into the output buffer and returns nothing; the caller
        /// owns both buffers, which must hold at least height x width pixels of the given type.
        /// </summary>
        public void PerformTransform(IntPtr inputBuffer, IntPtr outputBuffer, MatType inputMatrixType, MatType outputMatrixType)
        {

            if ((_outputTransformedWidth == 0) || (_outputTransformedHeight == 0))
            {
                return;
            }

            if ((_inputImageWidth == 0) || (_inputImageHeight == 0))
            {
                return;
            }

            // No warp is possible until CreateImageTransformMatrix has produced a matrix.
            if (_transformedMatrix == null)
            {
                return;
            }

            try
            {
                // FromPixelData takes rows (height) before columns (width) and wraps the existing
                // memory, so WarpPerspective writes its result directly into outputBuffer.
                using (var matInput = Mat.FromPixelData(_inputImageHeight, _inputImageWidth, inputMatrixType, inputBuffer))
                using (var transformedOutput = Mat.FromPixelData(_outputTransformedHeight, _outputTransformedWidth, outputMatrixType, outputBuffer))
                {
                    Cv2.WarpPerspective(matInput, transformedOutput, _transformedMatrix, new OpenCvSharp.Size(_outputTransformedWidth, _outputTransformedHeight));
                }

            }
            catch (Exception e)
            {
                // Errors are logged and swallowed, so the output buffer may be left partly or
                // wholly unwritten.
                ErrorLogService.Error(this.GetType(), "Error in Image Transform ", e);
            }

        }

        /// <summary>
        /// Same as PerformTransform, but the input is sized by the mask dimensions and warped with
        /// the mask matrix into the shared output size.
        /// </summary>
        public void PerformMaskTransform(IntPtr inputBuffer, IntPtr outputBuffer, MatType inputMatrixType, MatType outputMatrixType)
        {

            if ((_outputTransformedWidth == 0) || (_outputTransformedHeight == 0))
            {
                return;
            }
            if ((_inputMaskWidth == 0) || (_inputMaskHeight == 0))
            {
                return;
            }
            if (_transformedMaskMatrix == null)
            {
                return;
            }

            try
            {
                using (var matInput = Mat.FromPixelData(_inputMaskHeight, _inputMaskWidth, inputMatrixType, inputBuffer))
                using (var transformedOutput = Mat.FromPixelData(_outputTransformedHeight, _outputTransformedWidth, outputMatrixType, outputBuffer))
                {
                    Cv2.WarpPerspective(matInput, transformedOutput, _transformedMaskMatrix, new OpenCvSharp.Size(_outputTransformedWidth, _outputTransformedHeight));
                }

            }
            catch (Exception e)
            {
                ErrorLogService.Error(this.GetType(), "Error in Mask Transform ", e);
            }

        }

        /// <summary>
        /// Returns the new matrix, or null when the sizes or points are missing or the OpenCV call
        /// fails.
        /// </summary>
        public Mat CreateImageTransformMatrix()
        {
            try
            {
                if ((_outputTransformedWidth == 0) || (_outputTransformedHeight == 0))
                {
                    return null;
                }

                // If AssignMappingCoordinates never stored points, this Length access throws, and
                // the catch below logs it and returns null.
                if (_inputImageMappingPoints.Length != 4)
                {
                    return null;
                }
                if (_outputImageMappingPoints.Length != 4)
                {
                    return null;
                }

                // System.Drawing PointF values are copied into OpenCV Point2f values, in the same
                // order, because GetPerspectiveTransform takes OpenCV points.
                Point2f[] _inputImagePoints = new Point2f[]
                {
                            new Point2f(_inputImageMappingPoints[0].X,_inputImageMappingPoints[0].Y),
                            new Point2f(_inputImageMappingPoints[1].X,_inputImageMappingPoints[1].Y),
                            new Point2f(_inputImageMappingPoints[2].X,_inputImageMappingPoints[2].Y),
                            new Point2f(_inputImageMappingPoints[3].X,_inputImageMappingPoints[3].Y)
                };
                Point2f[] _outputImagePoints = new Point2f[]
                {
                            new Point2f(_outputImageMappingPoints[0].X,_outputImageMappingPoints[0].Y),
                            new Point2f(_outputImageMappingPoints[1].X,_outputImageMappingPoints[1].Y),
                            new Point2f(_outputImageMappingPoints[2].X,_outputImageMappingPoints[2].Y),
                            new Point2f(_outputImageMappingPoints[3].X,_outputImageMappingPoints[3].Y)
                };

                // Releases the previous native matrix before it is replaced.
                _transformedMatrix?.Dispose();

                // Example: input corners (0,0),(640,0),(640,480),(0,480) mapped to
                // (0,0),(320,0),(320,240),(0,240) give a matrix that halves both axes.
                _transformedMatrix = Cv2.GetPerspectiveTransform(_inputImagePoints, _outputImagePoints);
                // Inv returns an expression, and the cast evaluates it into a Mat.
                _reverseTransformedMatrix = (Mat)_transformedMatrix.Inv();

                return _transformedMatrix;
            }
            catch (Exception e)
            {
                ErrorLogService.Error(this.GetType(), "Error in creating Image Transform matrix ", e);
            }

            return null;
        }

        /// <summary>
        /// Like CreateImageTransformMatrix, but maps the mask corners onto the image output
        /// corners, and no inverse is computed.
        /// </summary>
        public Mat CreateMaskTransformMatrix()
        {
            try
            {

                if ((_outputTransformedWidth == 0) || (_outputTransformedHeight == 0))
                {
                    return null;
                }

                if (_inputMaskMappingPoints.Length != 4)
                {
                    return null;
                }
                if (_outputImageMappingPoints.Length != 4)
                {
                    return null;
                }

                Point2f[] _inputMaskPoints = new Point2f[]
                {
                            new Point2f(_inputMaskMappingPoints[0].X,_inputMaskMappingPoints[0].Y),
                            new Point2f(_inputMaskMappingPoints[1].X,_inputMaskMappingPoints[1].Y),
                            new Point2f(_inputMaskMappingPoints[2].X,_inputMaskMappingPoints[2].Y),
                            new Point2f(_inputMaskMappingPoints[3].X,_inputMaskMappingPoints[3].Y)
                };
                Point2f[] _outputMaskPoints = new Point2f[]
                {
                            new Point2f(_outputImageMappingPoints[0].X,_outputImageMappingPoints[0].Y),
                            new Point2f(_outputImageMappingPoints[1].X,_outputImageMappingPoints[1].Y),
                            new Point2f(_outputImageMappingPoints[2].X,_outputImageMappingPoints[2].Y),
                            new Point2f(_outputImageMappingPoints[3].X,_outputImageMappingPoints[3].Y)
                };

                _transformedMaskMatrix?.Dispose();
                _transformedMaskMatrix = Cv2.GetPerspectiveTransform(_inputMaskPoints, _outputMaskPoints);

                return _transformedMaskMatrix;

            }
            catch (Exception e)
            {
                ErrorLogService.Error(this.GetType(), "Error in creating mask transform matrix ", e);
            }

            return null;

        }





    }
}
