/*
 * Concrete sided selection with a fitting, built through the Create factories. Each constructor
 * registers the new instance with OfficeSystemRoot and then runs Initialize. Create(info) first
 * looks up a registered item by the token's TokenID and returns it instead of constructing a
 * duplicate. That cast throws if the found item is of another type.
 */
namespace ProFit.OfficeSystem
{
    public class OfficeSystemDummySelection : OfficeSystemSidedSelectionWithFitting, IOfficeSystemDummySelection
    {

        #region Constructors
        protected OfficeSystemDummySelection()
            : this(new OfficeSystemInfo(OfficeSystemType.DummySelection))
        {
        }

        protected OfficeSystemDummySelection(OfficeSystemInfo info)
            : base(info)
        {
            OfficeSystemRoot.Instance.RegisterItem(this);
            Initialize();
        }
        #endregion

        #region Factory Methods
        public static OfficeSystemDummySelection Create()
        {
            return new OfficeSystemDummySelection();
        }

        public static OfficeSystemDummySelection Create(OfficeSystemInfo info)
        {
            OfficeSystemDummySelection item = (OfficeSystemDummySelection)OfficeSystemRoot.Instance.FindExistingItem(info.Token.TokenID);

            if (item == null)
            {
                item = new OfficeSystemDummySelection(info);
            }

            return item;
        }
        #endregion
    }
}
