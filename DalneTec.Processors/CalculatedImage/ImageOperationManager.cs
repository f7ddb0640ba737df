/*
 * Holds one image operation together with a reference image path and an operand order, and applies
 * that operation to live frames. SetOperation chooses the operation and clears the loaded flag.
 * The next ExecuteOperation then reads the reference image's deci-K values once through
 * ReadReferenceImageFrame and reuses that cached array for later frames until SetOperation runs
 * again. SetOperation must be called before ExecuteOperation.
 */
using System;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Imaging;
using DalneTec.Common.Recording;

namespace DalneTec.Processors.CalculatedImage
{
    public class ImageOperationManager
    {
        private string _referenceImagePath;
        private IImageOperation _currentOperation;
        private ImageOperandOrder _currentOrder;
        private ushort[] _cachedReferenceImage;
        private bool _isReferenceImageLoaded = false;

        public void SetOperation(string referenceImagePath, ImageOperationType operationType, ImageOperandOrder order)
        {
            _currentOperation = CreateOperation(operationType);
            _currentOrder = order;
            _referenceImagePath = referenceImagePath;
            _isReferenceImageLoaded = false;
        }

        /// <summary>
        /// Only Subtract is mapped, and any other type throws NotImplementedException. Because
        /// CreateOperation runs before SetOperation assigns anything, a throw leaves the previous
        /// operation, order and path in place.
        /// </summary>
        private IImageOperation CreateOperation(ImageOperationType operationType)
        {
            return operationType switch
            {
                ImageOperationType.Subtract => new ImageSubtractOperation(),
                _ => throw new NotImplementedException($"Operation {operationType} is not supported.")
            };
        }

        public ImageFrame ExecuteOperation(ImageFrame imageFrame)
        {
            if (!_isReferenceImageLoaded)
            {
                LoadReferenceImageData();
            }

            return _currentOperation.ProcessImageFrames(_cachedReferenceImage, imageFrame, _currentOrder);
        }

        public void LoadReferenceImageData()
        {
            // The flag is set before the read, so a read that throws or returns null is not
            // retried on later frames. A null array then reaches the operation, and its
            // subtraction throws ArgumentException.
            _isReferenceImageLoaded = true;
            _cachedReferenceImage = null;
            try
            {
                _cachedReferenceImage = ReadReferenceImageFrame.GetReferenceImageDeciKValues(_referenceImagePath);
            }
            catch (Exception)
            {
                throw;
            }

        }
    }
}
