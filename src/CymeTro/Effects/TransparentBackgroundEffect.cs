/*
 * Xamarin.Forms routing effect that is resolved to the platform effect registered under the id
 * passed to the base constructor.
 */
using Xamarin.Forms;

namespace CymeTro.Effects
{
    public class TransparentBackgroundEffect : RoutingEffect
    {
        public TransparentBackgroundEffect() : base("CymeTro.TransparentBackgroundEffect")
        {
        }
    }
}
