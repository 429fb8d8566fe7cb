/*
 * Stand-in for the MahApps.Metro UI library, which no package registry here serves. It holds only
 * the members TorteDex calls: MetroWindow, Extensions.Invoke and the ThemeManager with its themes
 * and accents. Each theme and accent is a small dictionary of brushes; ChangeAppStyle puts the
 * chosen two into the application's resources, and every MetroWindow takes its colours from them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
        public MetroWindow()
        {
            SetResourceReference(BackgroundProperty, ThemeManager.WindowBackgroundKey);
            SetResourceReference(ForegroundProperty, SystemColors.ControlTextBrushKey);
            SetResourceReference(BorderBrushProperty, ThemeManager.AccentKey);
            BorderThickness = new Thickness(1);
        }
    }

    public static class Extensions
    {
        /// <summary>
        /// Runs the action on the object's dispatcher and returns once it has run.
        /// </summary>
        public static void Invoke(this DispatcherObject dispatcherObject, Action invokeAction)
        {
            dispatcherObject.Dispatcher.Invoke(invokeAction);
        }
    }
}

namespace MahApps.Metro
{
    public class AppTheme
    {
        public string Name { get; set; }
        public ResourceDictionary Resources { get; set; }
    }

    public class Accent
    {
        public string Name { get; set; }
        public ResourceDictionary Resources { get; set; }
    }

    public static class ThemeManager
    {
        public const string WindowBackgroundKey = "WindowBackgroundBrush";
        public const string AccentKey = "AccentColorBrush";

        private static readonly List<AppTheme> appThemes = new List<AppTheme>
        {
            new AppTheme { Name = "BaseLight", Resources = BrushDictionary(WindowBackgroundKey, Colors.White) },
            // The dark theme also darkens the system brushes that the standard controls draw with.
            new AppTheme { Name = "BaseDark", Resources = WithDarkButtons(BrushDictionary(WindowBackgroundKey, Color.FromRgb(0x25, 0x25, 0x25),
                SystemColors.WindowBrushKey, Color.FromRgb(0x2D, 0x2D, 0x2D),
                SystemColors.ControlBrushKey, Color.FromRgb(0x3C, 0x3C, 0x3C),
                SystemColors.ControlTextBrushKey, Colors.White)) },
        };

        private static readonly List<Accent> accents = new List<Accent>
        {
            new Accent { Name = "Yellow", Resources = BrushDictionary(AccentKey, Color.FromRgb(0xFE, 0xDE, 0x06)) },
        };

        public static IEnumerable<AppTheme> AppThemes => appThemes;

        public static IEnumerable<Accent> Accents => accents;

        public static AppTheme GetAppTheme(string appThemeName)
        {
            return appThemes.FirstOrDefault(t => t.Name == appThemeName);
        }

        /// <summary>
        /// Replaces the theme and accent dictionaries in the application's resources.
        /// </summary>
        public static void ChangeAppStyle(Application app, Accent newAccent, AppTheme newTheme)
        {
            var merged = app.Resources.MergedDictionaries;
            foreach (var old in appThemes.Select(t => t.Resources).Concat(accents.Select(a => a.Resources)))
                merged.Remove(old);
            merged.Add(newTheme.Resources);
            merged.Add(newAccent.Resources);
        }

        /// <summary>
        /// Builds a dictionary from pairs of a resource key and a colour.
        /// </summary>
        private static ResourceDictionary BrushDictionary(params object[] keysAndColors)
        {
            var dictionary = new ResourceDictionary();
            for (int i = 0; i < keysAndColors.Length; i += 2)
                dictionary[keysAndColors[i]] = new SolidColorBrush((Color)keysAndColors[i + 1]);
            return dictionary;
        }

        /// <summary>
        /// Buttons paint a light background of their own; the dark theme gives them its control brush.
        /// </summary>
        private static ResourceDictionary WithDarkButtons(ResourceDictionary dictionary)
        {
            var style = new Style(typeof(System.Windows.Controls.Button));
            style.Setters.Add(new Setter(System.Windows.Controls.Control.BackgroundProperty, dictionary[SystemColors.ControlBrushKey]));
            dictionary[typeof(System.Windows.Controls.Button)] = style;
            return dictionary;
        }
    }
}
