/*
 * Checks two ways a ProtocolModel is read back: from a .pro2 file written with JsonService and
 * read by readProtocolFromFile, and from a processed-data CSV that
 * readProcessedDataFileForProtocolModel reads the protocol from. Both tests write into a
 * TempFolder.
 */
using System.Collections.Generic;
using System.IO;
using BrinoRix.Model.EISModels;
using BrinoRix.Model.ProtocolModels;
using BrinoRix.Services;
using Xunit;

namespace BrinoRix.Tests
{
    public class ProtocolFileTests
    {
        [Fact]
        public void AnEisStepReadBackFromAPro2FileKeepsItsModelType()
        {
            using (TempFolder folder = new TempFolder())
            {
                ProtocolModel written = new ProtocolModel
                {
                    Charger = Charger.TenAmp,
                    Version = "2.12.1",
                    ProtocolStepList = new List<ProtocolStepModel>
                    {
                        new ProtocolStepModel
                        {
                            StepType = GlobalData.StepType.EIS,
                            GamryEISModel = new PotentiostaticEISModel { ACVoltage = 15, DCVoltageReference = GlobalData.DCVoltage.vsEref }
                        }
                    }
                };
                string path = folder.File("eis.pro2");
                string json = JsonService.SerializeObject(written);
                File.WriteAllText(path, json);

                ProtocolModel read = HelperMethods.readProtocolFromFile(path);

                // The JSON must name the concrete EIS class in a $type entry, and reading must
                // then give back a PotentiostaticEISModel equal to the one written.
                Assert.Contains("\"$type\": \"PotentiostaticEISModel\"", json);
                Assert.Equal(Charger.TenAmp, read.Charger);
                PotentiostaticEISModel model = Assert.IsType<PotentiostaticEISModel>(read.ProtocolStepList[0].GamryEISModel);
                Assert.True(model.IsEqualTo(written.ProtocolStepList[0].GamryEISModel));
                // IsEqualTo must be false against an EIS model of another class.
                Assert.False(model.IsEqualTo(new HybridEISModel()));
            }
        }

        [Theory]
        [InlineData("Version: 2.10.0", 1)]
        [InlineData("Version: 2.9.9", 0)]
        public void ADataFileGivesItsProtocolOnlyFromVersion2_10On(string versionLine, int stepCount)
        {
            using (TempFolder folder = new TempFolder())
            {
                // Most of the eighteen entries are null and are written as empty lines; index 7
                // names the protocol, index 14 holds the version and index 17 the protocol JSON.
                string[] lines = new string[18];
                lines[7] = "Protocol: cell.pro2";
                lines[14] = versionLine;
                // The step type is given as the number 1; exactly one step must come back when the
                // version allows it.
                lines[17] = "{\"ProtocolStepList\":[{\"StepType\":1}]}";
                string path = folder.File("cell.csv");
                File.WriteAllLines(path, lines);

                ProtocolModel read = HelperMethods.readProcessedDataFileForProtocolModel(path);

                // A null result and an empty step list both count as zero steps here.
                Assert.Equal(stepCount, read?.ProtocolStepList.Count ?? 0);
            }
        }
    }
}
