namespace CommonNamespace
{
    /// <summary>
    /// A string passed by reference where ref cannot be used, for example through
    /// Dispatcher.Invoke: the callee sets Value and the caller reads it afterwards.
    /// </summary>
    public class StringByReference
    {
        public string Value = "";
    }
}
