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

                Assert.Contains("\"$type\": \"PotentiostaticEISModel\"", json);
                Assert.Equal(Charger.TenAmp, read.Charger);
                PotentiostaticEISModel model = Assert.IsType<PotentiostaticEISModel>(read.ProtocolStepList[0].GamryEISModel);
                Assert.True(model.IsEqualTo(written.ProtocolStepList[0].GamryEISModel));
                Assert.False(model.IsEqualTo(new HybridEISModel()));
            }
        }

        [Fact]
        public void AModelTypeWrittenWithItsNamespaceIsReadToo()
        {
            string json = "{\"ProtocolStepList\":[{\"StepType\":18,\"GamryEISModel\":{\"$type\":\"BrinoRix.Model.EISModels.HybridEISModel, BrinoRix\",\"ACVoltage\":20.0}}]}";

            ProtocolModel read = JsonService.DeserializeObject<ProtocolModel>(json);

            Assert.Equal(20.0, Assert.IsType<HybridEISModel>(read.ProtocolStepList[0].GamryEISModel).ACVoltage);
        }

        [Theory]
        [InlineData("Version: 2.9.9", true)]
        [InlineData("Version: 2.10.0", false)]
        [InlineData("Version: 2.12.1", false)]
        [InlineData("no version here", true)]
        public void OnlyAnOlderVersionLineIsLessThanTheVersion(string line, bool isOlder)
        {
            Assert.Equal(isOlder, MigrationService.IsLessThanVersion(line, 2, 10, 0));
        }
    }
}
