using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Sunny.UI;
using WebView2.DevTools.Dom;

namespace Obsalin
{
    public static class App
    {
        /// <summary>The folder that holds each account's browser session folder.</summary>
        public static string PathSessions = AppDomain.CurrentDomain.BaseDirectory + "Sessions\\";

        /// <summary>The open windows whose texts follow the language.</summary>
        public static readonly List<Form> TranslateForms = new List<Form>();

        public static void Debug(string message, string category)
        {
            Console.WriteLine("{0:HH:mm:ss} [{1}] {2}", DateTime.Now, category, message);
        }

        public static class UI
        {
            public static readonly string VersionNumber = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }
    }

    public static class StringHelper
    {
        public static bool IsNumber(string value)
        {
            return int.TryParse(value, NumberStyles.None, CultureInfo.InvariantCulture, out _);
        }

        /// <summary>The text between the first start marker and the end marker after it; "" when either is missing.</summary>
        public static string GetBetween(string value, string start, string end)
        {
            var from = value.IndexOf(start, StringComparison.Ordinal);
            if (from < 0) return "";
            from += start.Length;
            var to = value.IndexOf(end, from, StringComparison.Ordinal);
            return to < 0 ? "" : value.Substring(from, to - from);
        }

        public static string Left(string value, int length)
        {
            return value.Substring(0, Math.Min(Math.Max(length, 0), value.Length));
        }

        public static string Right(string value, int length)
        {
            return value.Substring(value.Length - Math.Min(Math.Max(length, 0), value.Length));
        }
    }

    public static class StringExtensions
    {
        /// <summary>The text after the first marker; "" when it is missing.</summary>
        public static string GetAfter(this string value, string marker)
        {
            var at = value.IndexOf(marker, StringComparison.Ordinal);
            return at < 0 ? "" : value.Substring(at + marker.Length);
        }

        /// <summary>The text before the first marker; "" when it is missing.</summary>
        public static string GetBefore(this string value, string marker)
        {
            var at = value.IndexOf(marker, StringComparison.Ordinal);
            return at < 0 ? "" : value.Substring(0, at);
        }

        public static string ReplaceByEmpty(this string value, string[] parts)
        {
            foreach (var part in parts) value = value.Replace(part, "");
            return value;
        }

        /// <summary>
        /// Fills each X of the format with the number's last digits (an empty format keeps the number as
        /// found); with comma-separated initials, a number whose digits start with none of them gives "".
        /// </summary>
        public static string FormatPhone(this string phone, string format, string filterInitial)
        {
            var digits = new string(phone.Where(char.IsDigit).ToArray());
            var slots = (format ?? "").Count(c => c == 'X');
            if (slots > 0 && digits.Length >= slots) digits = digits.Substring(digits.Length - slots);
            var initials = (filterInitial ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (initials.Length > 0 && !initials.Any(i => digits.StartsWith(i.Trim(), StringComparison.Ordinal))) return "";
            if (slots == 0 || digits.Length < slots) return phone;
            var next = 0;
            return new string(format.Select(c => c == 'X' ? digits[next++] : c).ToArray());
        }

        public static string EncryptRSA(this string value, string key)
        {
            using (var rsa = MachineKey(key))
            {
                return Convert.ToBase64String(rsa.Encrypt(Encoding.UTF8.GetBytes(value), true));
            }
        }

        public static string DecryptRSA(this string value, string key)
        {
            using (var rsa = MachineKey(key))
            {
                return Encoding.UTF8.GetString(rsa.Decrypt(Convert.FromBase64String(value), true));
            }
        }

        /// <summary>An RSA key made once and kept in this machine's key store under the key's name.</summary>
        private static RSACryptoServiceProvider MachineKey(string key)
        {
            return new RSACryptoServiceProvider(2048, new CspParameters { KeyContainerName = "Obsalin" + key });
        }
    }

    public static class ControlExtensions
    {
        /// <summary>The checked nodes' texts, comma-separated; the box's text when it holds no nodes.</summary>
        public static string GetTreeSelectedNodes(this UIComboBox box)
        {
            var nodes = box.Items.OfType<UITreeNode>().Where(n => n.Checked).Select(n => n.Text).ToList();
            return nodes.Count > 0 ? string.Join(",", nodes) : box.Text;
        }

        /// <summary>The first element the XPath finds; null when none, or when it does not parse and errors are ignored.</summary>
        public static async Task<WebView2.DevTools.Dom.HtmlElement> FindElementSafe(this WebView2DevToolsContext driver, string xpath, bool ignoreError)
        {
            try
            {
                return (await driver.XPathAsync(xpath)).FirstOrDefault();
            }
            catch (Exception) when (ignoreError)
            {
                return null;
            }
        }

        public static Font ToFont(this UIFontStyle style, float size)
        {
            return new Font(SystemFonts.DefaultFont.FontFamily, size, (FontStyle)style);
        }
    }

    public static class TreeviewHelper
    {
        /// <summary>Every node below, depth first.</summary>
        public static IEnumerable<TreeNode> Descendants(TreeNodeCollection nodes)
        {
            foreach (TreeNode node in nodes)
            {
                yield return node;
                foreach (var child in Descendants(node.Nodes)) yield return child;
            }
        }
    }

    public class RandomGenerator
    {
        private static readonly Random Random = new Random();

        /// <summary>A number from min to max, both included.</summary>
        public int RandomNumber(int min, int max)
        {
            lock (Random)
            {
                return Random.Next(min, max + 1);
            }
        }
    }

    public enum UIFontStyle
    {
        Regular = FontStyle.Regular,
        Bold = FontStyle.Bold
    }

    public class UITreeNode : TreeNode
    {
        public string RightText { get; set; }

        public bool Type { get; set; }
    }
}

namespace Obsalin.Localization
{
    public static class Message
    {
        public static string CannotFindTitle { get; } = "Cannot find the title of the page";
    }
}
