using Xamarin.Forms;

namespace CymeTro.Interfaces
{
    /// <summary>
    /// Platform services that shared code cannot implement itself, such as text measurement and
    /// screen metrics.
    /// </summary>
    public interface ICrossUtils
    {
        string ComputeMd5Hash(string text);

        // A label must be updated for bounds to reflect text changes.
        Size CalculateLabelBounds(Label label);

        // Quickly calculate the bounding box of the given text.
        Size CalculateLabelBounds(string text, double fontSize, bool isBold, bool isItalic);

        void DeleteFile(string path);
        
        // If necessary, round the requested cornerRadius up to the next step
        // that is supported. On X Forms, they specify a corner radius of 16, and
        // the draw call rounds that up to 24.
        float GetCompatibleCornerRadius(float requestedCornerRadius);

        /// <summary>
        /// Screen size comes as whole numbers; ScreenDensity converts between these and Forms
        /// coordinates.
        /// </summary>
        int ScreenWidth();

        int ScreenHeight();

        // Use this value to convert xamarin.forms coordinates to actual hardware coordinates.
        float ScreenDensity();

        // Always on top of other.
        // iOS doesnt support setting the status bar always on top, so this is only used on android
        // so that our overlay image icons appear correctly in the share popup view.
        void UpdateStatusBar(bool isDark, string color);
    }
}
