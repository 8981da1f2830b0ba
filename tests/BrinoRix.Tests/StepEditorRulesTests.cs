/*
 * Checks HelperMethods' conversion of current units to amps and its rule for custom variable
 * names. The first test sets the static Capacity, which stays set afterwards.
 */
using Xunit;

namespace BrinoRix.Tests
{
    public class StepEditorRulesTests
    {
        [Fact]
        public void CurrentUnitsGiveAmps()
        {
            // With capacity 2, 250 mA gives 0.25 A, C/xx with 4 gives 2 / 4 = 0.5 A, and xx-C with
            // 0.5 gives 0.5 × 2 = 1 A.
            HelperMethods.Capacity = 2;

            Assert.Equal(0.25, HelperMethods.ActualCurrent(250, HelperMethods.ConvertStringToIUnits("mA")));
            Assert.Equal(0.5, HelperMethods.ActualCurrent(4, HelperMethods.ConvertStringToIUnits("C/xx")));
            Assert.Equal(1, HelperMethods.ActualCurrent(0.5, HelperMethods.ConvertStringToIUnits("xx-C")));
        }

        [Fact]
        public void AVariableNameNeedsALetterAndNoSpace()
        {
            // A name with letters, digits and a dot passes; digits alone fail, and so does a
            // space.
            Assert.True(HelperMethods.CustomVariable_IsValid("v1.2"));
            Assert.False(HelperMethods.CustomVariable_IsValid("12"));
            Assert.False(HelperMethods.CustomVariable_IsValid("a b"));
        }
    }
}
