/*
 * Checks ProfileBase persistence through the Sample subclass: XML save and load, deep and
 * member-wise copies, change notification, and the application's settings file in the working
 * folder. Derived is marked XmlIgnore, and save, load and both copy methods are expected to drop
 * it. Parallel test runs are turned off for the assembly, because the last test changes the
 * process's current directory.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using GarvaNor;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FormulaDownloader.Tests
{
    /// <summary>
    /// Only Name goes through SetValue, so it is the only property that raises PropertyChanged.
    /// Count and Net are plain auto-properties that still persist.
    /// </summary>
    public class Sample : ProfileBase
    {
        private string _name;
        public string Name { get { return _name; } set { SetValue(ref _name, value); } }
        public int Count { get; set; }
        public NetSettings Net { get; set; } = new NetSettings();
        [XmlIgnore]
        public string Derived { get; set; }
    }

    public class ProfileBaseTests
    {
        [Fact]
        public void MissingFileLoadsDefaultsAndSavedFileLoadsBack()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".conf");
            // A path that does not exist yields a new default instance instead of an error.
            Assert.Equal(0, ProfileBase.Load<Sample>(path).Count);

            new Sample { Name = "a", Count = 3, Derived = "x" }.Save(path);
            var back = ProfileBase.Load<Sample>(path);
            Assert.Equal("a", back.Name);
            Assert.Equal(3, back.Count);
            Assert.Null(back.Derived);

            File.WriteAllText(path, "not xml");
            // Unreadable content is not treated like a missing file: Load lets the failure
            // surface.
            Assert.ThrowsAny<Exception>(() => ProfileBase.Load<Sample>(path));
            File.Delete(path);
        }

        [Fact]
        public void DeepCopyIsIndependent()
        {
            var src = new Sample { Name = "a" };
            src.Net.Port = 7;
            // Net must be cloned, not shared, so changing the copy's port leaves the source at 7.
            var copy = ProfileBase.DeepCopy(src);
            copy.Net.Port = 8;
            Assert.Equal(7, src.Net.Port);
            Assert.Equal("a", copy.Name);
        }

        [Fact]
        public void CopyFromCarriesPersistedPropertiesOnly()
        {
            var src = new Sample { Name = "b", Count = 5, Derived = "x" };
            var deep = new Sample();
            deep.DeepCopyFrom(src);
            Assert.Equal("b", deep.Name);
            // DeepCopyFrom gives the target its own Net object, while MemberWiseCopyFrom below
            // shares the source's reference.
            Assert.NotSame(src.Net, deep.Net);
            Assert.Null(deep.Derived);

            var shallow = new Sample();
            string changed = null;
            shallow.PropertyChanged += (s, e) => changed = e.PropertyName;
            shallow.MemberWiseCopyFrom(src);
            // Copying goes through the setters, so Name raises PropertyChanged on the target.
            Assert.Equal("Name", changed);
            Assert.Equal(5, shallow.Count);
            Assert.Same(src.Net, shallow.Net);
            Assert.Null(shallow.Derived);
        }

        [Fact]
        public void SetValueNotifiesOnlyOnChange()
        {
            var s = new Sample();
            int n = 0;
            s.PropertyChanged += (o, e) => n++;
            // Setting null over null and a over a are not changes. Only the step from null to a
            // counts, which leaves one event.
            s.Name = null;
            s.Name = "a";
            s.Name = "a";
            Assert.Equal(1, n);
        }

        [Fact]
        public void TemplateSettingsSaveAndLoadInWorkingFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            string old = Directory.GetCurrentDirectory();
            try
            {
                // The settings file name is relative. The test therefore switches to a fresh
                // folder and restores the old one even on failure.
                Directory.SetCurrentDirectory(dir);
                // AppStat is reached through a static member, so Settings is reset by hand before
                // each step.
                var app = Customized.AppStatus.AppStat;
                app.Settings = new Customized.UserSettings();
                app.SaveAll();
                Assert.True(File.Exists(Path.Combine(dir, "settings.conf")));
                app.Settings = null;
                app.LoadAll();
                Assert.NotNull(app.Settings);
                // The template's settings hold no value of their own, so a file that cannot be
                // read shows that LoadAll reads this folder's file and keeps what it had.
                File.WriteAllText(Path.Combine(dir, "settings.conf"), "not xml");
                app.Settings = null;
                app.LoadAll();
                Assert.Null(app.Settings);
            }
            finally
            {
                Directory.SetCurrentDirectory(old);
                Directory.Delete(dir, true);
            }
        }
    }
}
