/*
 * Checks two round trips: a ConfigurationBaseFileModel written as JSON to a charger-named path and
 * read back with FileUtils and JsonService, and LimitData copying. In the copying test, Copy gives
 * an object of a new limit type that no longer shares its values with the source, and
 * RestrictedCopy takes only some fields from its source. Each test builds its own data, and the
 * first works inside a TempFolder that is removed at the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BrinoRix.Model;
using BrinoRix.Model.ProtocolModels;
using BrinoRix.Services;
using BrinoRix.Utilities;
using Xunit;

namespace BrinoRix.Tests
{
    public class ConfigurationAndLimitsTests
    {
        [Fact]
        public void TheUsersOfAConfigurationBaseFileAreReadAsStartUpDialogReadsThem()
        {
            using (TempFolder folder = new TempFolder())
            {
                ConfigurationBaseFileModel written = new ConfigurationBaseFileModel
                {
                    configBaseList = new List<ConfigurationBaseFileModel.ConfigurationBase>
                    {
                        new ConfigurationBaseFileModel.ConfigurationBase(7, "Ada", "Fast charge",
                            new List<ProtocolStepModel> { new ProtocolStepModel { StepType = GlobalData.StepType.Charge, Current = "2" } },
                            "Ada's steps", true, new DateTime(2026, 1, 2))
                    }
                };
                // StartUpDialog: <configuration path><charger>\ConfigurationBase.txt
                string configFilePath = folder.Path + "/" + Charger.TwoAmp + "\\" + "ConfigurationBase.txt";
                // Charger.TwoAmp is joined into the path as text, giving a charger folder that
                // nothing here creates first, so the reads below pass only if WriteAllText writes
                // through it.
                FileUtils.WriteAllText(configFilePath, JsonService.SerializeObject(written));

                // ReadAllText returns a pair whose Item1 is the text and Item2 the state, as
                // FileUtilsTests also shows.
                var fileData = FileUtils.ReadAllText(configFilePath);
                ConfigurationBaseFileModel read = JsonService.DeserializeObject<ConfigurationBaseFileModel>(fileData.Item1);

                // Assert.Single fails unless exactly one configuration came back, and returns that
                // one.
                ConfigurationBaseFileModel.ConfigurationBase config = Assert.Single(read.configBaseList);
                // The tuple compares four fields at once; the description and date are not
                // checked.
                Assert.Equal((7, "Ada", "Fast charge", true), (config.ID, config.userName, config.configurationName, config.isDefault));
                Assert.Equal("2", config.defaultProtocolStepModels[0].Current);
            }
        }

        [Fact]
        public void ACopyOfLimitsIsIndependentAndARestrictedCopyLeavesTheCurrent()
        {
            // Global limits: voltage 2 to 4.2, current 0 to 10, temperature -20 to 60.
            LimitData global = new LimitData(LimitType.Global)
            {
                VoltageOperationLowerValue = 2, VoltageOperationUpperValue = 4.2,
                CurrentOperationLowerValue = 0, CurrentOperationUpperValue = 10,
                TempOperationLowerValue = -20, TempOperationUpperValue = 60, CanEditVoltage = true
            };

            // Setting the copy's upper current to 5 must leave the global limit at 10, and the two
            // must then compare unequal.
            LimitData step = global.Copy(LimitType.Step);
            step.CurrentOperationUpperValue = 5;

            Assert.Equal(LimitType.Step, step.limitType);
            Assert.Equal(10, global.CurrentOperationUpperValue);
            Assert.False(step.IsEqualTo(global));
            // 6 is above the upper bound of 5 and is out of range, while 5 itself counts as
            // inside.
            Assert.True(step.LimitOutOfRangeCurrent(6));
            Assert.False(step.LimitOutOfRangeCurrent(5));

            // The OCV limit starts with an upper current of 1, which the restricted copy must
            // keep.
            LimitData storage = new LimitData(LimitType.OCV) { CurrentOperationUpperValue = 1 };
            storage.RestrictedCopy(step);
            // Voltage, temperature and CanEditVoltage come over from step, while the current bound
            // stays 1 rather than taking step's 5.
            Assert.Equal((2, 4.2, -20, 60, true), (storage.VoltageOperationLowerValue, storage.VoltageOperationUpperValue,
                storage.TempOperationLowerValue, storage.TempOperationUpperValue, storage.CanEditVoltage));
            Assert.Equal(1, storage.CurrentOperationUpperValue);
        }
    }
}
