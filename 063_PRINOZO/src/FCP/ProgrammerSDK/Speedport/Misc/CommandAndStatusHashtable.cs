/*
 * Holds a single static Hashtable, assigned once, that pairs six integer keys with small integer
 * values; the class otherwise has only an empty constructor.
 */
using System.Collections;

namespace PRINOZO.FCP.ProgrammerSDK.Speedport.Misc
{
    class CommandAndStatusHashtable
    {
        public static readonly Hashtable StatusByte = new Hashtable
        {
            { 20, 4 },
            { 21, 2 },
            { 23, 4 },
            { 24, 4 },
            { 240, 4 },
            { 28, 4 }
        };

        public CommandAndStatusHashtable()
        {

        }
    }
}
