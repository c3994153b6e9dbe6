/*
 * Side option. Assessment matches its key against "left" and "right", and Audiometry and RECD use
 * the key as their flag prefix.
 */
namespace Gallavia.Speechmap
{
    class Side : ISide
    {
        string _key;
        string _title;

        public override string ToString()
        {
            return _title;
        }
        public string key       {get{return _key;}}
        public string title     {get{return _title;}}

        internal Side(string key, string title)
        {
            _key = key;
            _title = title;
        }
    }
}
