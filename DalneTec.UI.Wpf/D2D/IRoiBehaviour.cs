/*
 * Contract for a region-of-interest interaction mode: it is activated with shared RoiLayerState,
 * handles mouse events and draws its own extras through Direct2D.
 */
namespace DalneTec.UI.Wpf.D2D
{
    using System.Windows.Controls;

    internal interface IRoiBehaviour
    {
        void HandleMouseEvents(MouseEvent mouseEvent, RoiLayerState state);

        void DrawModeSpecificFeatures(SharpDX.Direct2D1.DeviceContext deviceContext, RoiLayerState state);

        void Activate(RoiLayerState state, object activationData);

        bool IsManipulationActive { get; }
    }
}
