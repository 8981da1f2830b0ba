/*
 * Builds the starting conditions for each kind of step, one ObservableCollection of Condition per
 * kind, all owned by the ControlList passed in. Each Condition is created first with its label,
 * modifier and joiner. Its statement controls are then built pointing back at it, and only then is
 * the finished list assigned through the ConditionStatement setter so each statement gets its
 * IsFirstItem change. Every call creates new instances, so two ConditionsData objects never share
 * a Condition or statement.
 */
using System.Collections.ObjectModel;

namespace BrinoRix
{
    internal class ConditionsData
    {
        /// <summary>
        /// Public fields, one per step kind. Each starts empty and gets its defaults later in the
        /// constructor, with End step added before Save data where both exist.
        /// </summary>
        public ObservableCollection<Condition> CCCV;
        public ObservableCollection<Condition> CCCVD;
        public ObservableCollection<Condition> CCD;
        public ObservableCollection<Condition> CC;
        public ObservableCollection<Condition> OC;
        public ObservableCollection<Condition> SetTemperature;
        public ObservableCollection<Condition> EIS;

        public ConditionsData(ControlList parentControlList)
        {
            CCCV = new ObservableCollection<Condition>();
            CCCVD = new ObservableCollection<Condition>();
            CCD = new ObservableCollection<Condition>();
            CC = new ObservableCollection<Condition>();
            OC = new ObservableCollection<Condition>();
            SetTemperature = new ObservableCollection<Condition>();
            EIS = new ObservableCollection<Condition>();

            //CCCV
            Condition CCCVEnd = new Condition(parentControlList){ ConditionModifier ="During CV", ConditionAndOr=AndOr.AND, ConditionLabel="End step"};
            // The end condition above sets its modifier while its statement list is still empty,
            // so the ConditionModifier setter updates no drop-downs, and AND joins its two end
            // statements instead of the default OR. This save condition sets "Any time", which
            // equals the default, so that setter returns early.
            Condition CCCVSave = new Condition(parentControlList){ ConditionModifier ="Any time", ConditionLabel = "Save data" };

           
            // Each statement is constructed with its owning Condition, which is why the Condition
            // must exist before this list is built.
            ObservableCollection<ConditionStatementControl> CCCVendConditionStatements= new ObservableCollection<ConditionStatementControl>
            {
                new ConditionStatementControl(CCCVEnd) { LeftSideCondition = "abs(I)", ConditionOperator="<", RightSideCondition="50", RightSideUnits="C/xx" },
                new ConditionStatementControl(CCCVEnd) { LeftSideCondition = "hold time", ConditionOperator=">", RightSideCondition="5", RightSideUnits="minutes"}
            };
            ObservableCollection<ConditionStatementControl> CCCVsaveConditionStatements = new ObservableCollection<ConditionStatementControl>
            {
                new ConditionStatementControl(CCCVSave) { LeftSideCondition = "ΔI", ConditionOperator=">", RightSideCondition="10", RightSideUnits="mA" },
                new ConditionStatementControl(CCCVSave) { LeftSideCondition = "ΔV", ConditionOperator=">", RightSideCondition="0.005", RightSideUnits="V"},
                new ConditionStatementControl(CCCVSave) { LeftSideCondition = "Δt", ConditionOperator=">", RightSideCondition="300", RightSideUnits="seconds" }

            };

            // Assigning through the property rather than the field raises the condition's own
            // change and asks each new statement to raise IsFirstItem. The two conditions are then
            // added in End-then-Save order.
            CCCVEnd.ConditionStatement = CCCVendConditionStatements;
            CCCVSave.ConditionStatement = CCCVsaveConditionStatements;
            CCCV.Add(CCCVEnd);
            CCCV.Add(CCCVSave);


            //CCCVD
            Condition CCCVDEnd = new Condition(parentControlList) { ConditionModifier = "During CV", ConditionAndOr = AndOr.AND, ConditionLabel = "End step" };
            // CCCVD repeats CCCV's values exactly but with its own Condition and statement
            // instances, so editing one set leaves the other untouched.
            Condition CCCVDSave = new Condition(parentControlList) { ConditionModifier = "Any time", ConditionLabel = "Save data" };


            ObservableCollection<ConditionStatementControl> CCCVDendConditionStatements = new ObservableCollection<ConditionStatementControl>
            {
                new ConditionStatementControl(CCCVDEnd) { LeftSideCondition = "abs(I)", ConditionOperator="<", RightSideCondition="50", RightSideUnits="C/xx" },
                new ConditionStatementControl(CCCVDEnd) { LeftSideCondition = "hold time", ConditionOperator=">", RightSideCondition="5", RightSideUnits="minutes"}
            };
            ObservableCollection<ConditionStatementControl> CCCVDsaveConditionStatements = new ObservableCollection<ConditionStatementControl>
            {
                new ConditionStatementControl(CCCVDSave) { LeftSideCondition = "ΔI", ConditionOperator=">", RightSideCondition="10", RightSideUnits="mA" },
                new ConditionStatementControl(CCCVDSave) { LeftSideCondition = "ΔV", ConditionOperator=">", RightSideCondition="0.005", RightSideUnits="V"},
                new ConditionStatementControl(CCCVDSave) { LeftSideCondition = "Δt", ConditionOperator=">", RightSideCondition="300", RightSideUnits="seconds" }

            };

            CCCVDEnd.ConditionStatement = CCCVDendConditionStatements;
            CCCVDSave.ConditionStatement = CCCVDsaveConditionStatements;
            CCCVD.Add(CCCVDEnd);
            CCCVD.Add(CCCVDSave);

            //CCD
            Condition CCDSave = new Condition(parentControlList) { ConditionLabel = "Save data" };

            // CCD has only a Save data condition. It never sets a modifier or joiner, so it keeps
            // "Any time" and OR, and ToString gives "[Any time, Save data " followed by the two
            // statements' text and "]".
            ObservableCollection<ConditionStatementControl> CCDConditionStatements = new ObservableCollection<ConditionStatementControl>
            {
                new ConditionStatementControl(CCDSave) { LeftSideCondition = "ΔV", ConditionOperator=">", RightSideCondition="0.005", RightSideUnits="V"},
                new ConditionStatementControl(CCDSave) { LeftSideCondition = "Δt", ConditionOperator=">", RightSideCondition="300", RightSideUnits="seconds" }

            };
            CCDSave.ConditionStatement = CCDConditionStatements;
            CCD.Add(CCDSave);

            //CC
            Condition CCSave = new Condition(parentControlList) { ConditionLabel = "Save data" };

            // CC carries the same two save statements as CCD, again as separate instances bound to
            // CCSave.
            ObservableCollection<ConditionStatementControl> CCConditionStatements = new ObservableCollection<ConditionStatementControl>
            {

                new ConditionStatementControl(CCSave) { LeftSideCondition = "ΔV", ConditionOperator=">", RightSideCondition="0.005", RightSideUnits="V"},
                new ConditionStatementControl(CCSave) { LeftSideCondition = "Δt", ConditionOperator=">", RightSideCondition="300", RightSideUnits="seconds" }

            };
            
            CCSave.ConditionStatement = CCConditionStatements;
            CC.Add(CCSave);

           
            //OC
            Condition OCEnd = new Condition(parentControlList) { ConditionLabel = "End step" };
            Condition OCSave = new Condition(parentControlList) { ConditionLabel = "Save data" };

            // OC is the only set here whose End step has a single statement, so its joiner, left
            // at OR, has nothing to join.
            ObservableCollection<ConditionStatementControl> OCendCondition = new ObservableCollection<ConditionStatementControl>
            {
                new ConditionStatementControl(OCEnd) { LeftSideCondition = "step time", ConditionOperator=">", RightSideCondition="10", RightSideUnits="minutes"}
            };
            ObservableCollection<ConditionStatementControl> OCsaveConditionStatements = new ObservableCollection<ConditionStatementControl>
            {
                new ConditionStatementControl(OCSave) { LeftSideCondition = "ΔV", ConditionOperator=">", RightSideCondition="0.005", RightSideUnits="V"},
                new ConditionStatementControl(OCSave) { LeftSideCondition = "Δt", ConditionOperator=">", RightSideCondition="300", RightSideUnits="seconds" }

            };

            OCEnd.ConditionStatement = OCendCondition;
            OCSave.ConditionStatement = OCsaveConditionStatements;


            OC.Add(OCEnd);
            OC.Add(OCSave);


            //SetTemperature
            Condition SetTemperatureEnd = new Condition(parentControlList) { ConditionLabel = "End step",ConditionAndOr=AndOr.AND };
            // The end condition above uses AND but sets no modifier, so it keeps the default "Any
            // time"; this save condition has a single statement.
            Condition SetTemperatureSave = new Condition(parentControlList) { ConditionLabel = "Save data" };

            ObservableCollection<ConditionStatementControl> SetTemperatureEndCondition = new ObservableCollection<ConditionStatementControl>
            {
                new ConditionStatementControl(SetTemperatureEnd) { LeftSideCondition = "Temperature Variance", ConditionOperator="+/-", RightSideCondition="1", RightSideUnits="°C"},
                new ConditionStatementControl(SetTemperatureEnd) { LeftSideCondition = "Temperature Hold", ConditionOperator=">", RightSideCondition="15", RightSideUnits="minutes"}
            };
            ObservableCollection<ConditionStatementControl> SetTemperatureSaveConditionStatements = new ObservableCollection<ConditionStatementControl>
            {
                new ConditionStatementControl(SetTemperatureSave) { LeftSideCondition = "Δt", ConditionOperator=">", RightSideCondition="300", RightSideUnits="seconds" }
            };

            SetTemperatureEnd.ConditionStatement = SetTemperatureEndCondition;
            SetTemperatureSave.ConditionStatement = SetTemperatureSaveConditionStatements;
            SetTemperature.Add(SetTemperatureEnd);
            SetTemperature.Add(SetTemperatureSave);

            //EIS

            Condition EISSave = new Condition(parentControlList) { ConditionLabel = "Save data" };


            // EIS, like CCD and CC, gets no End step condition, only Save data.
            ObservableCollection<ConditionStatementControl> EISsaveConditionStatements = new ObservableCollection<ConditionStatementControl>
            {
                new ConditionStatementControl(EISSave) { LeftSideCondition = "ΔV", ConditionOperator=">", RightSideCondition="0.005", RightSideUnits="V"},
                new ConditionStatementControl(EISSave) { LeftSideCondition = "Δt", ConditionOperator=">", RightSideCondition="300", RightSideUnits="seconds" }

            };

            EISSave.ConditionStatement = EISsaveConditionStatements;

            // After this, each of the seven lists holds at least one Condition, and every
            // Condition has at least one statement.
            EIS.Add(EISSave);


        }

        
    }
  
}
