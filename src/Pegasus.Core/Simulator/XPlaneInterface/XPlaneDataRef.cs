/*
 * Holds the latest float received for one subscribed DataRef. SetValue ignores updates for any
 * other sender index, and IsValid stays false until the first matching value arrives.
 */
namespace Seltera.Pegasus.Simulator.XPlaneInterface;

internal class XPlaneDataRef : IXPlaneDataRef
{
    private bool isValid;

    public string Name { get; }
    public int SenderIndex { get; }
    public float Value { get; private set; }
    public bool IsValid => isValid;

    public XPlaneDataRef(string name, int senderIndex)
    {
        Name = name;
        SenderIndex = senderIndex;
        isValid = false;
    }

    public void SetValue(int index, float value)
    {
        if (index != SenderIndex)
        {
            return;
        }

        Value = value;
        isValid = true;
    }
}
