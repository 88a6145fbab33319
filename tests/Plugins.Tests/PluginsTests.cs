/*
 * Tests plugin code from several assemblies: the query string parser of the Facebook
 * authentication form, reached through the extern alias fb; SerializationUtility.ParseTree
 * together with EncryptUtility; the preset list and detail forms; the runner UI made by
 * SettingUIFactory; and the resize step before upload. The Field and Call helpers reach private
 * fields and handlers by name on each object's runtime type.
 */
extern alias fb;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Mivolix.Action;
using Mivolix.DocumentCapture.Action;
using PicasaActionUI;
using Xunit;

public class PluginsTests
{
    static T Field<T>(object o, string name)
    {
        return (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);
    }

    static object Call(object o, string name, params object[] args)
    {
        // Invoke wraps any exception thrown by the called method in a TargetInvocationException.
        return o.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(o, args);
    }

    static PicasaActionImpl Preset(string name)
    {
        PicasaActionImpl a = new PicasaActionImpl();
        a.Name = name;
        return a;
    }

    [Fact]
    public void FacebookParseQueryStringReadsTheTokenFromTheRedirect()
    {
        // Expected results: the token value " AbC1 " is trimmed to "AbC1", the pair "bad=a=b"
        // gives an empty string, and a missing key gives null.
        var q = fb::FacebookAction.AuthenticationForm.ParseQueryString("https://h/cb?access_token= AbC1 &expires_in=60&bad=a=b");
        Assert.Equal("AbC1", q["access_token"]);
        Assert.Equal("60", q["expires_in"]);
        Assert.Equal("", q["bad"]);
        Assert.Null(q["missing"]);
    }

    [Fact]
    public void ParseTreeSkipsUnknownElementsAndReadsBackAnEncodedEmptyToken()
    {
        StringBuilder sb = new StringBuilder();
        using (XmlWriter w = XmlWriter.Create(sb))
        {
            w.WriteStartElement("doc");
            w.WriteStartElement("unknown");
            w.WriteElementString("name", "inner");
            w.WriteEndElement();
            // The token is an empty string encrypted with the password "pw"; the reader below must
            // decrypt it back to "".
            EncryptUtility.WriteEncodeTextToXml(w, "token", "", "pw");
            w.WriteElementString("name", "outer");
            w.WriteEndElement();
        }
        // The comment after the root shows where ParseTree leaves the reader: on the node that
        // follows </doc>.
        using (XmlReader r = XmlReader.Create(new StringReader(sb + "<!--end-->")))
        {
            r.MoveToContent();
            List<string> names = new List<string>();
            string token = null;
            var table = new Dictionary<string, XmlElementFoundEventHandler>();
            table.Add("name", () => names.Add(r.ReadElementContentAsString()));
            table.Add("token", () => token = EncryptUtility.CreateDecryptTextReaderProcessor("pw", EncryptUtility.SymmetricAlgorithmType.Des)(r));
            SerializationUtility.ParseTree(r, table, "doc");
            // The "name" inside the unknown element is skipped along with that element, so only
            // "outer" is collected.
            Assert.Equal(new[] { "outer" }, names);
            Assert.Equal("", token);
            Assert.Equal(XmlNodeType.Comment, r.NodeType);
        }

        // A root with no children, empty or self-closing, ends at itself and leaves what follows.
        foreach (string empty in new[] { "<doc></doc>", "<doc/>" })
        {
            using (XmlReader r = XmlReader.Create(new StringReader("<list>" + empty + "<name>next</name></list>")))
            {
                r.MoveToContent();
                // Moves from <list> onto the <doc> element that ParseTree starts from.
                r.Read();
                List<string> names = new List<string>();
                var table = new Dictionary<string, XmlElementFoundEventHandler>();
                table.Add("name", () => names.Add(r.ReadElementContentAsString()));
                SerializationUtility.ParseTree(r, table, "doc");
                Assert.Empty(names);
                // The reader stops on the following sibling, which is left unread.
                Assert.Equal("name", r.Name);
            }
        }
    }

    [Fact]
    public void PresetListStopsAddingAtThirtyAndDeletesTheSelectedOne()
    {
        using (var form = new PicasaSettingForm())
        {
            IAction[] presets = new IAction[30];
            for (int i = 0; i < presets.Length; i++)
            {
                presets[i] = Preset("p" + i);
            }
            form.SetActions(presets);
            Button add = Field<Button>(form, "addButton");
            // Thirty presets is the limit, so Add is disabled.
            Assert.False(add.Enabled);

            Field<ListBox>(form, "serverList").SelectedIndex = 1;
            Call(form, "deleteButton_Click", form, EventArgs.Empty);
            IAction[] left = form.GetActions();
            Assert.Equal(29, left.Length);
            // Deleting index 1 removes "p1", leaving p0, p2, p3 …, so "p2" moves to index 1 and
            // Add is enabled again.
            Assert.Equal("p2", left[1].Name);
            Assert.True(add.Enabled);
            Assert.True((bool)Call(form, "HasSameActionName", "p3", null));
            // Passing the action that has the name excludes it from the check, and the name
            // comparison is case-sensitive.
            Assert.False((bool)Call(form, "HasSameActionName", "p3", left[2]));
            Assert.False((bool)Call(form, "HasSameActionName", "P3", null));
        }
    }

    [Fact]
    public void DetailFormCutsTheNameToThirtyBytes()
    {
        using (var form = new PicasaDetailSettingForm())
        {
            TextBox name = Field<TextBox>(form, "nameText");
            CancelEventArgs e = new CancelEventArgs();
            name.Text = new string('a', 30);
            // Thirty ASCII letters are 30 bytes under any common code page, so the name is
            // accepted.
            Call(form, "nameText_Validating", name, e);
            Assert.False(e.Cancel);

            name.Text = new string('\u00e9', 31);
            Call(form, "nameText_Validating", name, e);
            Assert.True(e.Cancel);
            int bytes = Encoding.Default.GetByteCount(name.Text);
            // The name is cut to the longest run of whole characters that fits in 30 bytes. If
            // Encoding.Default is UTF-8, each é takes 2 bytes, so 31 characters (62 bytes) become
            // 15 (30 bytes); with a single-byte code page, 31 become 30.
            Assert.True(bytes <= 30 && bytes + Encoding.Default.GetByteCount("\u00e9") > 30);
            Assert.Equal(new string('\u00e9', name.Text.Length), name.Text);
        }
    }

    [Fact]
    public void RunnerShowsTheGivenActionAndHandsItBackWithTheUsersChanges()
    {
        using (var runner = new SettingUIFactory().CreateRunnerUI(Guid.Empty))
        {
            PicasaActionImpl given = Preset("Holiday");
            given.AlbumName = "Trip";
            given.ImageSize = ImageSize.Size_1024;
            given.AccessToken = "at";
            given.RefreshToken = "rt";
            given.Folder = "Scans";
            runner.SelectedAction = given;

            PicasaSettingControl control = Field<PicasaSettingControl>(runner, "picasaSettingControl1");
            ComboBox sizes = Field<ComboBox>(control, "imageSizeCombo");
            // The action holds ImageSize.Size_1024, and the combo's selected item equals
            // ImageSize.Pixel1024.
            Assert.Equal(ImageSize.Pixel1024, sizes.SelectedItem);
            Assert.Equal("Trip", Field<ComboBox>(control, "albumCombo").Text);

            // The size is changed through the combo before OK; the action handed back carries the
            // new size, Size_800.
            sizes.SelectedIndex = 4;
            Call(runner, "okButton_Click", runner, EventArgs.Empty);
            PicasaActionImpl back = (PicasaActionImpl)runner.SelectedAction;
            Assert.Equal(given.Id, back.Id);
            Assert.Equal("Holiday", back.Name);
            Assert.Equal("Trip", back.AlbumName);
            Assert.Equal(ImageSize.Size_800, back.ImageSize);
            Assert.Equal("rt", back.RefreshToken);
            Assert.Equal("Scans", back.Folder);
        }
    }

    [Fact]
    public void UploadResizesOnlyWhenTheChosenSizeIsSmallerThanTheImage()
    {
        string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        Directory.CreateDirectory(dir);
        string src = Path.Combine(dir, "page.png");
        using (Bitmap bm = new Bitmap(3000, 1500))
        {
            bm.Save(src, System.Drawing.Imaging.ImageFormat.Png);
        }
        try
        {
            PicasaActionImpl action = new PicasaActionImpl();
            string temp = Path.Combine(dir, "tmp");
            action.ImageSize = ImageSize.Original;
            // With Original the input path itself is returned and nothing is written.
            Assert.Equal(src, Call(action, "ResizeBeforeUpload", temp, src));

            action.ImageSize = ImageSize.Pixel1024;
            string resized = (string)Call(action, "ResizeBeforeUpload", temp, src);
            // The "tmp" folder is not created by the test, yet the resized copy appears there
            // under the source file name.
            Assert.Equal(Path.Combine(temp, "page.png"), resized);
            using (Bitmap bm = new Bitmap(resized))
            {
                // The long side becomes 1024 and the 2:1 ratio is kept: 1500 × 1024 / 3000 = 512.
                Assert.Equal(new Size(1024, 512), bm.Size);
            }

            action.ImageSize = ImageSize.Size_2048;
            string small = Path.Combine(dir, "small.png");
            File.Copy(resized, small);
            // The 1024-pixel copy is smaller than 2048, so the input path is returned unchanged.
            Assert.Equal(small, Call(action, "ResizeBeforeUpload", temp, small));
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }
}
