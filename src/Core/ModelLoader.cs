using GTA;

namespace LSNetwork.Core
{
    public static class ModelLoader
    {
        /// <summary>
        /// Requests a model and waits until it's loaded, up to <paramref name="timeoutMs"/>.
        /// Returns true if the model finished loading within the timeout.
        /// </summary>
        public static bool RequestAndWait(Model model, int timeoutMs = 1500)
        {
            // Skip the request when already loaded so no wait time is spent.
            if (model.IsLoaded) return true;
            // The timeout is passed to Request, which itself waits for up to that many
            // milliseconds; the result is re-read afterwards rather than trusted from the call.
            model.Request(timeoutMs);
            return model.IsLoaded;
        }
    }
}
