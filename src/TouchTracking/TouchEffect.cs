using Xamarin.Forms;

namespace TouchTracking
{
    /// <summary>
    /// Reports the touches on the element it is attached to through TouchAction (OnTouchEffectAction in the pages).
    /// </summary>
    public class TouchEffect : RoutingEffect
    {
        public event TouchActionEventHandler TouchAction;

        public TouchEffect() : base("TouchTracking.TouchEffect")
        {
        }

        public bool Capture { set; get; }

        public void OnTouchAction(Element element, TouchActionEventArgs args)
        {
            TouchAction?.Invoke(element, args);
        }
    }
}
