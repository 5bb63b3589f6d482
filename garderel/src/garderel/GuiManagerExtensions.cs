namespace garderel
{
    /// <summary>
    /// GuiManager.ShowFrame&lt;T&gt;(): opens the frame named like the script class T and returns
    /// the script (gui is the one GuiManager, as T.AsUI uses). It is hot code because under the VM a host generic method gets no script type
    /// argument, while typeof(T).Name works here.
    /// </summary>
    public static class GuiManagerExtensions
    {
        public static Tt ShowFrame<Tt>(this GuiManager gui) where Tt : class
        {
            return LSharpScript.T.AsUI<Tt>();
        }
    }
}
