/*
 * Picks UI colors from settings read through RegistryAccess and rewrites fixed CSS color literals
 * in HTML to match them. Fore colors follow UseLightUISkin, the back color follows CurrentScheme,
 * and GetHtmlColor turns any of these colors into a hex string for the rewriters. The Browse
 * methods read a whole file, pass its text through one rewriter and load the result into a
 * WebBrowser.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;

using Quarevel.Misc;

namespace ZaltaNix.Utils
{
    public class SchemeHelper
    {
        public static Color StandardForeColor
        {
            get
            {
                // A light skin gets the dark text color, and any other setting gets the light one.
                return (!RegistryAccess.UseLightUISkin ? QuarevelConstants.ColorForeLight : QuarevelConstants.ColorForeDark);
            }
        }

        public static Color SecondaryForeColor
        {
            get
            {
                return (!RegistryAccess.UseLightUISkin ? QuarevelConstants.ColorForeLight3 : Color.FromArgb(128, 128, 128));
            }
        }

        public static Color ThirdForeColor
        {
            get
            {
                return (!RegistryAccess.UseLightUISkin ? QuarevelConstants.ColorForeLight2 : Color.FromArgb(80, 80, 80));
            }
        }

        public static Color StandardBackColor
        {
            get
            {
                // Every scheme other than Dark gets the light background.
                return (RegistryAccess.CurrentScheme != ESchemeType.Dark ? QuarevelConstants.ColorBackLight : QuarevelConstants.ColorBackDarker);
            }
        }

        public static string GetHtmlColor(Color col)
        {
            // Alpha is dropped and each channel becomes two lowercase hex digits, so RGB 255,128,0
            // gives "#ff8000".
            return String.Format("#{0}{1}{2}", col.R.ToString("x2"), col.G.ToString("x2"), col.B.ToString("x2"));
        }

        public static string GetHtmlModifiedCssForCurrentScheme(string html)
        {
            if (html == null) return null;
            // Matching is exact and case-sensitive, so only the literal "background-color: #fff;"
            // with this spacing is replaced, and its replacement also adds a text color.
            return html
                .Replace("background-color: #fff;", String.Format("background-color: {0}; color: {1};", GetHtmlColor(StandardBackColor), GetHtmlColor(StandardForeColor)))
                .Replace("#777", GetHtmlColor(SecondaryForeColor))
                .Replace("#555", GetHtmlColor(ThirdForeColor))
                .Replace("#667", GetHtmlColor(ThirdForeColor))
                ;
        }

        public static string GetHtmlModifiedCssForDarkScheme(string html)
        {
            if (html == null) return null;
            // Same rewrite with fixed dark colors, whatever the current settings are.
            return html
                .Replace("background-color: #fff;", String.Format("background-color: {0}; color: {1};", GetHtmlColor(QuarevelConstants.ColorBackDarker), GetHtmlColor(QuarevelConstants.ColorForeLight)))
                .Replace("#777", GetHtmlColor(QuarevelConstants.ColorForeLight3))
                .Replace("#555", GetHtmlColor(QuarevelConstants.ColorForeLight2))
                .Replace("#667", GetHtmlColor(QuarevelConstants.ColorForeLight2))
                ;
        }

        public static void BrowseWithSchemeColor(WebBrowser browser, string url)
        {
            // A missing or disposed browser returns before the file is opened.
            if ((browser == null) || browser.IsDisposed) return;

            // Get a Stream for accessing the file.
            StreamReader objReader = new StreamReader(new FileStream(url, System.IO.FileMode.Open, FileAccess.Read));
            string content = objReader.ReadToEnd();

            browser.DocumentText = GetHtmlModifiedCssForCurrentScheme(content);

            // Close the Stream.
            objReader.Close();
            // Closing the reader also closes the FileStream it wraps.
            objReader.Dispose();
        }

        public static void BrowseWithDarkSchemeColor(WebBrowser browser, string url)
        {
            if ((browser == null) || browser.IsDisposed) return;

            // Get a Stream for accessing the file.
            StreamReader objReader = new StreamReader(new FileStream(url, System.IO.FileMode.Open, FileAccess.Read));
            string content = objReader.ReadToEnd();

            browser.DocumentText = GetHtmlModifiedCssForDarkScheme(content);

            // Close the Stream.
            objReader.Close();
            objReader.Dispose();
        }
    }
}
