/*
 * Checks how RecordSelectedInfoList turns timed camera selections into clips and how
 * PinnacleProjectHelper writes those clips and the source files into a project XML. The list is
 * filled by Select calls with a time, file paths per camera and a final End, and it is read both
 * through SplitClips and through the written project.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Xunit;

namespace MCLiveCapture.Tests
{
    public class RecordSelectedInfoListTests
    {
        /// <summary>
        /// The selections give three stretches: cam-a from 0 to 400, cam-b from 400 to 900 and
        /// cam-a from 900 to the end at 1500. Their durations are 400, 500 and 600.
        /// </summary>
        private static RecordSelectedInfoList TwoSwitches()
        {
            RecordSelectedInfoList list = new RecordSelectedInfoList();
            list.Select("cam-a", 0);
            list.Select("cam-b", 400);
            list.Select("cam-a", 900);
            list.SetFilePath("cam-a", @"C:\rec\A.mp4");
            list.SetFilePath("cam-b", @"C:\rec\B.mp4");
            list.End(1500);
            return list;
        }

        [Fact]
        public void RepeatedAndEmptyStretchesAreMergedOrLeftOut()
        {
            RecordSelectedInfoList list = new RecordSelectedInfoList();
            list.Select("cam-a", 0);
            list.Select("cam-a", 100);
            list.Select("cam-b", 300);
            list.Select("cam-c", 300);
            list.End(600);

            List<SelectedInfo> clips = list.SplitClips();

            Assert.Equal(new[] { 0UL, 300UL }, clips.Select(c => c.BeginTime));
            Assert.Equal(new[] { 300UL, 300UL }, clips.Select(c => c.Duration));
        }

        [Fact]
        public void ProjectFileHoldsSourceAndTimelineTracks()
        {
            // A folder with a GUID in its name keeps parallel runs from sharing the project file.
            string folder = Path.Combine(Path.GetTempPath(), "mcc-project-" + System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, "Project.xml");
            List<string> files = new List<string> { @"C:\rec\A.mp4", @"C:\rec\B.mp4" };

            Assert.True(PinnacleProjectHelper.CreatePinncaleProject(files, path, TwoSwitches()));

            XmlDocument project = new XmlDocument();
            project.Load(path);
            XmlNodeList sources = project.SelectNodes("//SourceStreams/Track");
            XmlNodeList clips = project.SelectNodes("//TimelineStreams/Track/*");
            Assert.Equal(2, sources.Count);
            // The first source track lasts 1500, which is the time passed to End.
            Assert.Equal("1500", ((XmlElement)sources[0].FirstChild).GetAttribute("Duration"));
            // Two switches give three clips, in order.
            IEnumerable<XmlElement> clipElements = clips.Cast<XmlElement>();
            Assert.Equal(new[] { @"C:\rec\A.mp4", @"C:\rec\B.mp4", @"C:\rec\A.mp4" }, clipElements.Select(c => c.GetAttribute("SourcePath")));
            Assert.Equal(new[] { "0", "400", "900" }, clipElements.Select(c => c.GetAttribute("BeginTime")));
            Assert.Equal(new[] { "400", "500", "600" }, clipElements.Select(c => c.GetAttribute("Duration")));
            // The second clip comes from cam-b, whose file is B.mp4, the second of the files
            // passed in, and it names Video_Track_2.
            Assert.Equal("Video_Track_2", ((XmlElement)clips[1]).GetAttribute("SourceTrack"));
        }
    }
}
