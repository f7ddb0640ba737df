/*
 * Callback signature that takes an id and a value, both as strings.
 */
namespace DalneTec.DALTATO.Common
{
    public delegate void ObservedTagDataChangedDelegate(string id,string value);
}
