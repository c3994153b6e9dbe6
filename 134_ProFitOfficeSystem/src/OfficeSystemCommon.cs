/*
 * Abstract base that makes every derived office-system type supply its own Initialize, equality,
 * hash code and string form.
 */
namespace ProFit.OfficeSystem
{
    public abstract class OfficeSystemCommon : IOfficeSystemCommon
    {
        #region Private Methods
        protected abstract void Initialize();
        #endregion
        #region Public Methods
        public abstract override bool Equals(object obj);
        public abstract override int GetHashCode();
        public abstract override string ToString(); 

        #endregion
    }
}
