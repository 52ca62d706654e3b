namespace WebContent.Client
{
    /// <summary>
    /// Token for tools and posted UI work that can outlive their creating item control.
    /// The generation changes only when that exact control ends, so a lifetime overlap for one
    /// item cannot make another currently-running item conclude that its tool is still live.
    /// </summary>
    public sealed class CallbackOwnership
    {
        private long _generation;

        public long Capture()
        {
            // Capture when the work is posted, then check it with IsCurrent before acting.
            return _generation;
        }

        public bool IsCurrent(long token)
        {
            return token == _generation;
        }

        public void End()
        {
            // Invalidates every token captured before this call.
            _generation++;
        }
    }
}
