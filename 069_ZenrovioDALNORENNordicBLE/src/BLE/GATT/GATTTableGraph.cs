/*
 * Empty class with only a parameterless constructor; it holds no state.
 */
namespace Zenrovio.DALNOREN.NordicBLE.BLE.GATT
{
    public class GATTTableGraph
    {
        public GATTTableGraph()
        {
        }
    }
}
