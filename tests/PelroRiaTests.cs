/*
 * Checks that CheckToolkit's CRC32, MD5 and SHA1 give the standard values for the text "123456789"
 * and for an empty file. It also drives LocaViewModel's region search, which rebuilds LocaItems
 * from a LocaInfo filter: a null filter lists every country, a code matches whatever its case, a
 * Chinese name matches, and an unknown code lists nothing.
 */
using System.IO;
using System.Linq;
using System.Text;
using PelroRia.CheckClass;
using PelroRia.ViewModel;
using Xunit;

namespace BravatoHelper.Tests
{
    public class PelroRiaTests
    {
        /// <summary>
        /// CheckToolkit's figures for a file: CRC32 through GetCrc32 on a stream, MD5 and SHA1 through Hash.HashFile.
        /// </summary>
        [Fact]
        public void ChecksumsOfAFileAreTheStandardOnes()
        {
            string path = Path.GetTempFileName();
            try
            {
                File.WriteAllText(path, "123456789", Encoding.ASCII);
                using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    // 0xCBF43926 is the standard CRC-32 check value for "123456789".
                    Assert.Equal(0xCBF43926u, new CRC32().GetCrc32(fs));
                }
                // HashFile returns upper-case hex with no separators.
                Assert.Equal("25F9E794323B453885F5181F1B624D0B", Hash.HashFile(path, "MD5"));
                Assert.Equal("F7C3BC1D808E04732ADF679965CCC34CA7AE3441", Hash.HashFile(path, "SHA1"));

                File.WriteAllBytes(path, new byte[0]);
                using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    // An empty stream must give a CRC of 0.
                    Assert.Equal(0u, new CRC32().GetCrc32(fs));
                }
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void RegionSearchWithoutFilterListsEveryCountry()
        {
            LocaViewModel vm = new LocaViewModel();
            vm.LoadLocaInfo(null);
            // All 250 entries are listed, each with a unique upper-case code.
            Assert.Equal(250, vm.LocaItems.Count);
            Assert.Equal(250, vm.LocaItems.Select(l => l.AreaCode).Distinct().Count());
            Assert.All(vm.LocaItems, l => Assert.Equal(l.AreaCode.ToUpper(), l.AreaCode));
        }

        [Fact]
        public void RegionSearchFindsByLowerCaseCode()
        {
            LocaViewModel vm = new LocaViewModel();
            // The lower-case "cn" must still match "CN", and the empty Chinese name must not
            // narrow the search.
            vm.LoadLocaInfo(new LocaInfo() { AreaCode = "cn", AreaNameZH = "" });
            LocaInfo loca = Assert.Single(vm.LocaItems);
            Assert.Equal("CN", loca.AreaCode);
            Assert.Equal("中国", loca.AreaNameZH);
            Assert.Equal("亚洲", loca.Continent);
        }

        [Fact]
        public void RegionSearchFindsByChineseName()
        {
            LocaViewModel vm = new LocaViewModel();
            // An empty code with a Chinese name searches by the name alone.
            vm.LoadLocaInfo(new LocaInfo() { AreaCode = "", AreaNameZH = "日本" });
            LocaInfo loca = Assert.Single(vm.LocaItems);
            Assert.Equal("JP", loca.AreaCode);
            Assert.Equal("Japan", loca.AreaNameEN);
        }

        [Fact]
        public void RegionSearchListsNothingForAnUnknownCode()
        {
            LocaViewModel vm = new LocaViewModel();
            vm.LoadLocaInfo(null);
            // The second call must replace the full list built by the first, not add to it.
            vm.LoadLocaInfo(new LocaInfo() { AreaCode = "zz", AreaNameZH = "" });
            Assert.Empty(vm.LocaItems);
        }
    }
}
