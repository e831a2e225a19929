/*
 * Builds an about dialog with a version line taken from the version helper and a program-title
 * block assembled from any number of titles, given as plain strings or as dynamic resources. The
 * link handlers pass each clicked URI to Process.Start.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;
using IpFuncLib.Helpers;
using IpFuncLib.Misc;
using IpMaterialDesign.Misc;

namespace IpMaterialDesign
{
    /// <summary>
    /// Логика взаимодействия для AboutDialog.xaml
    /// </summary>
    public partial class AboutDialog : IDialog
    {
        private AboutDialog(IEnumerable<string> titles)
        {
            this.InitializeComponent();
            var version = VersionHelper.GetVersion(out var date);
            // Shows only the major and minor parts, followed by the date in the current culture's
            // short date pattern. For example, version 3.1.x.x gives "3.1 (date)".
            this.TextBlockVersion.Text = $"{version.Major}.{version.Minor} ({date:d})";

            this.TextBlockProgram.Inlines.Clear();
            // Null titles are skipped, and a LineBreak goes before every title except the first
            // one added. The Count check covers a leading null: for {null, "A", "B"} the result is
            // "A", break, "B", with no break before "A".
            using (var en = titles.GetEnumerator())
            {
                if (en.MoveNext())
                {
                    if (en.Current != null)
                        this.TextBlockProgram.Inlines.Add(en.Current);
                    while (en.MoveNext())
                    {
                        if (en.Current == null) continue;
                        if (this.TextBlockProgram.Inlines.Count > 0)
                            this.TextBlockProgram.Inlines.Add(new LineBreak());
                        this.TextBlockProgram.Inlines.Add(en.Current);
                    }
                }
            }
            this.Resources.ReplaceLanguageResource("IpMaterialDesign");
        }

        public AboutDialog(params string[] titles) : this((IEnumerable<string>)titles) { }

        /// <summary>
        /// Each resource's Value is read once, when the dialog is built.
        /// </summary>
        public AboutDialog(params DynamicResource[] titles) : this(titles.Select(e => e.Value)) { }

        private void Company_Navigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(e.Uri.AbsoluteUri);
        }

        private void Mail_Navigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(e.Uri.AbsoluteUri);
            // Unlike Company_Navigate, this handler marks the navigation event as handled after
            // starting the process.
            e.Handled = true;
        }
    }
}
