/*
 * Internal contract for an X-Plane data reference, with a validity flag and an indexed float
 * setter.
 */
namespace Seltera.Pegasus.Simulator.XPlaneInterface;

internal interface IXPlaneDataRef
{
    bool IsValid { get; }
    void SetValue(int index, float value);
}
