/*
 * A nested enum, eStates, names four states; the outer class holds nothing else.
 */
namespace USBMehrfachAusleseSoftware
{
    public class TracheostomaStates
    {
        public enum eStates
        {
            NormalBreathing,
            StoringData,
            StoringCSVData,
            CalculatingSystemParameters
        }
    }
}
