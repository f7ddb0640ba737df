namespace DalneTec.Common.Enumerations;

/// <summary>
/// Focus step of the DALTATO FocusType command: 1 moves the focus out (increase), 2 in.
/// </summary>
public enum FocusDALTATO
{
    Far = 1,
    Near = 2
}
