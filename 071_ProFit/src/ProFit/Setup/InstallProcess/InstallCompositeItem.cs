/*
 * An install item made of child items, one plain InstallItem per direct Feature child of its XML
 * element. GetInstallItems yields the children in document order, which is the order ExeInstall
 * runs them. CreateTemp caches each child in turn, moving the composite's InstallCache from
 * Caching to Cached and then setting Cached. If a child throws, the state stays at Caching.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using System.Linq;

namespace ProFit.Setup.InstallProcess
{
   public class InstallCompositeItem : InstallItem
    {
        private List<InstallItem> installList;
        protected List<XElement> _elements;

        public InstallCompositeItem(XElement element)
            : base(element)
        {
            this.installList = new List<InstallItem>();
            var elements = element.Elements("Feature");
            this._element = element;
            this._elements = elements.ToList();
            foreach (var item in this._elements)
            {
                this.installList.Add(new InstallItem(item));
            }
        }

        public override IEnumerable<InstallItem> GetInstallItems()
        {
            foreach (var element in installList)
            {
                yield return element;
            }
        }

        public override void CreateTemp()
        {
            InstallCache = Caching.Caching;

            foreach (InstallItem item in installList)
            {
                item.CreateTemp();
            }

            InstallCache = Caching.Cached;
            Cached = true;
        }
    }
}
