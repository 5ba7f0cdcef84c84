/*
 * Single shared hook through which each FullScreenFade reports its alpha every Update.
 */
namespace rendering
{
    public class FadeDispatcher
    {
        public static FadeDispatcher Instance = new FadeDispatcher();
        public delegate void OnEvent(float value, bool contextChange);
        public OnEvent OnFade;
        public FadeDispatcher() { }
    }
}
