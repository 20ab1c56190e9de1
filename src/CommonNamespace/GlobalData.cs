/*
 * Keeps a shared closed flag on one lazily created instance, which Get makes on first call and
 * returns on later calls.
 */
namespace CommonNamespace
{
    class GlobalData
    {
        static GlobalData _this;

        /// <summary>
        /// Starts false, since it is never initialized, until a caller sets IsClosed.
        /// </summary>
        bool _isClosed;
        public bool IsClosed
        {
            get
            {
                return _isClosed;
            }
            set
            {
                _isClosed = value;
            }
        }

        public static GlobalData Get()
        {
            if (_this == null)
            {
                _this = new GlobalData();
            }
            return _this;
        }
    }
}
