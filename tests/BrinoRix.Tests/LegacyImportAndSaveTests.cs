/*
 * Checks the import of old protocol text into ProtocolStepModel lists, and
 * HelperMethods.SafeFileSave. The import tests pass bracketed lines straight to parseOld20AmpText
 * and BuildLegacyProtocolStepList and read back step types, loop counts, units, voltages and
 * condition clauses. The save test writes into a TempFolder.
 */
using System.IO;
using BrinoRix.Model.ProtocolModels;
using Xunit;

namespace BrinoRix.Tests
{
    public class LegacyImportAndSaveTests
    {
        [Fact]
        public void TheOld20AmpImportKeepsTheStepsAfterEachRepeatBlockAndGivesEachConditionAModifier()
        {
            // Two repeat blocks, of 3 and of 2, each hold one increment; a top-level increment and
            // a CC-CV charge block follow. The repeat-count lines end in a carriage return.
            string[] lines =
            {
                "[Repeat the step(s) below]", "[Repeat count 3]\r", "[Increment the cycle counter]", "[End repeat]",
                "[Repeat the step(s) below]", "[Repeat count 2]\r", "[Increment the cycle counter]", "[End repeat]",
                "[Increment the cycle counter]", "[CC-CV charge]", "[End CCCV charge]"
            };
            // Passed by ref so the parser can move it through the lines; its value afterwards is
            // not checked.
            int start = 0;

            var steps = HelperMethods.parseOld20AmpText(lines, ref start);

            // There are four top-level steps, so the increments inside the repeat blocks must not
            // appear at this level.
            Assert.Equal(new[] { GlobalData.StepType.Repeat, GlobalData.StepType.Repeat, GlobalData.StepType.Increment, GlobalData.StepType.cccvCharge }, steps.ConvertAll(s => s.StepType));
            Assert.Equal(new[] { 3, 2 }, new[] { steps[0].TimesToLoop, steps[1].TimesToLoop });
            Assert.Single(steps[1].ChildProtocolStepList);
            // Every condition on the CC-CV step must carry "Any time" as its modifier.
            Assert.All(steps[3].StepConditions, c => Assert.Equal("Any time", c.ConditionModifier));
        }

        /// <summary>
        /// The voltage is read only after the word "to"; a header without it leaves the step at
        /// "0.0".
        /// </summary>
        [Theory]
        [InlineData("[1: Constant_current_charge: 2 A to 4.2 V]", "4.2")]
        [InlineData("[1: Constant_current_charge: 2 A 4.2 V]", "0.0")]
        public void ALegacyHeaderGivesItsVoltageOnlyAfterTo(string header, string voltage)
        {
            // The header is followed by an indented "End step when" line, and reading from index 0
            // must give exactly one step.
            ProtocolStepModel step = Assert.Single(HelperMethods.BuildLegacyProtocolStepList(new[] { header, "    [End step when voltage > 4.2 V]" }, 0));

            Assert.Equal(("2", "A", voltage), (step.Current, step.CurrentUnitSelected, step.Voltage));
        }

        [Fact]
        public void ALegacyConditionLineWithOrAndAndGivesEachClauseInOrder()
        {
            ProtocolStepModel step = Assert.Single(HelperMethods.BuildLegacyProtocolStepList(new[] { "[1: Constant_current_charge: 2 A to 4.2 V]",
                "    [End step when voltage > 4.2 V or when Δt > 300 seconds and when step time > 2 hours]" }, 0));

            // Clauses joined by "or" and "and" must land, in their written order, in the first
            // condition's details, each named by the quantity on the left of its comparison.
            Assert.Equal(new[] { "voltage", "Δt", "step time" }, step.StepConditions[0].ConditionDetails.ConvertAll(d => d.LeftSideCondition));
        }

        [Fact]
        public void AFailedSafeFileSaveReturnsFalse()
        {
            using (TempFolder folder = new TempFolder())
            {
                // The subfolder is never created, so this save must return false; the second save
                // goes into the existing folder and must write the text exactly.
                string path = Path.Combine(folder.Path, "missing folder", "Settings.txt");

                Assert.False(HelperMethods.SafeFileSave(path, "{}"));
                Assert.True(HelperMethods.SafeFileSave(folder.File("Settings.txt"), "{}"));
                Assert.Equal("{}", File.ReadAllText(folder.File("Settings.txt")));
            }
        }
    }
}
