/*
 * Models one rule of a step as a label, a modifier and an ordered list of statement controls
 * joined by a single AND/OR, and keeps bound views current by raising change events. Setters store
 * the new value first and then push it outward. Changing the modifier asks every statement to
 * rebuild its drop-down values from this Condition, while changing the joiner or replacing the
 * list asks each statement to raise its own change. ToString and IsEqualTo read the same fields,
 * and copy rebuilds the whole tree under a new parent.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace BrinoRix
{
    public class Condition : INotifyPropertyChanged
    {
        private ControlList parent;
        private string conditionModifier = "Any time"; //e.g. "During CV" OR "During Cooling"
        private string conditionLabel = "End step"; //End step, Save data, 
        /// <summary>
        /// Created up front, and the ConditionStatement getter recreates it if it was set to null,
        /// so code reading through the property never gets null.
        /// </summary>
        private ObservableCollection<ConditionStatementControl> conditionStatement = new ObservableCollection<ConditionStatementControl>();
        private AndOr conditionAndOr = AndOr.OR; //Once all of the conditionstatements are compiled, should there be an AND or an OR between the statements. VISUALS WILL BE DONE ON EACH CONDITION STATEMENT INDIVIDUALLY.


        /// <summary>
        /// Only the parent is taken here; label, modifier and joiner start at the field defaults,
        /// and the statement list starts empty.
        /// </summary>
        public Condition(ControlList parent)
        {
            this.parent = parent;
        }
        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters call this with no
        /// argument; with no subscribers nothing is raised.
        /// </summary>
        private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] String propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Builds text such as "[During CV, End step " followed by each statement's own text run
        /// together, then "]". The joiner is not written, and an empty modifier drops the modifier
        /// and its comma, giving "[End step ...]".
        /// </summary>
        public override string ToString()
        {
            string output = "[";
            if (ConditionModifier != "")
            {
                output += ConditionModifier + ", ";
            }
            output += ConditionLabel + " ";

            foreach(ConditionStatementControl conditionStatement in conditionStatement)
            {
                output += conditionStatement.ToString();

            }
            output += "]";

            return output;
        }

        /// <summary>
        /// Equal means same label, modifier and joiner, and the same number of statements matching
        /// pairwise in order. The parent is not compared, and the same statements in a different
        /// order count as unequal.
        /// </summary>
        public bool IsEqualTo(Condition c)
        {
            if(this.ConditionLabel != c.conditionLabel)
            {
                return false;
            }
            if (this.conditionModifier != c.conditionModifier)
            {
                return false;
            }
            if (this.conditionAndOr != c.conditionAndOr)
            {
                return false;
            }
            
            ConditionStatementControl[] conditionStatementsC = c.conditionStatement.ToArray();
            ConditionStatementControl[] conditionStatementsThis = this.conditionStatement.ToArray();
            
            if(c.conditionStatement!=null && this.conditionStatement!=null)
            {
                if(conditionStatementsC.Length!=conditionStatementsThis.Length)
                {
                    return false;
                }
                // Each pair is compared by the statements' own IsEqualTo, stopping at the first
                // mismatch.
                for(int i = 0; i < conditionStatementsC.Length; i++) {
                    if(!conditionStatementsC[i].IsEqualTo(conditionStatementsThis[i]))
                    {
                        return false;
                    }
                }
            }else if(c.conditionStatement==null && this.conditionStatement==null)
            {
                //continue
            }else if((c.conditionStatement != null && this.conditionStatement == null) || (c.conditionStatement == null && this.conditionStatement != null))
            {
                    return false;
            }

            return true;
        }
        #region Properties
        public event PropertyChangedEventHandler PropertyChanged;
        public AndOr ConditionAndOr
        {
            get { return conditionAndOr; }
            set
            {
                if (value == conditionAndOr)
                    return;

                conditionAndOr = value;
                NotifyPropertyChanged();
                // The joiner is shown on each statement, so each is asked to raise a change for
                // ConditionAndOrDisplayValue after the field is updated.
                foreach (ConditionStatementControl cs in ConditionStatement)
                {
                    cs.NotifyPropertyChanged("ConditionAndOrDisplayValue");
                }
            }
        }
        public ControlList Parent
        {
            get { return parent; }
            set
            {
                if (value == parent)
                    return;

                parent = value;
                NotifyPropertyChanged();
            }
        }
        public string ConditionModifier
        {
            get { return conditionModifier; }
            set
            {
                if (value == conditionModifier)
                    return;

                // Stored before the loop because each statement is handed this Condition and reads
                // the new modifier from it. While the list is empty, as during an object
                // initializer, no statement is touched.
                conditionModifier = value;
                
                foreach(ConditionStatementControl cscont in ConditionStatement)
                {
                    cscont.ChangeConditionDropDownValues(this);
                    
                }
                NotifyPropertyChanged();
            }
        }
        public string ConditionLabel
        {
            get { return conditionLabel; }
            set
            {
                if (value == conditionLabel)
                    return;

                conditionLabel = value;
               
                NotifyPropertyChanged();
            }
        }

        public ObservableCollection<ConditionStatementControl> ConditionStatement
        {
            get {
                if (conditionStatement == null)
                {
                    conditionStatement = new ObservableCollection<ConditionStatementControl>();
                }
                return conditionStatement; 
            }
            set
            {
                if (value == conditionStatement)
                    return;

                // Only statements in the new collection get the IsFirstItem change; the ones in
                // the replaced collection are not notified.
                conditionStatement = value;
                NotifyPropertyChanged();
                foreach (ConditionStatementControl cs in ConditionStatement)
                {
                    cs.NotifyPropertyChanged("IsFirstItem");
                }
            }
        }

        #endregion

        /// <summary>
        /// Modifier and joiner are written to the fields directly, so no drop-down rebuild or
        /// per-statement notification runs, while the label goes through its property before anyone
        /// can subscribe. Each statement's copy is handed the new Condition, and the list is stored
        /// in the field, skipping the setter's events.
        /// </summary>
        public Condition copy(ControlList newParentControlList)
        {
            ObservableCollection<ConditionStatementControl> temp = new ObservableCollection<ConditionStatementControl>();
            Condition c = new Condition(newParentControlList){ conditionModifier = conditionModifier, conditionAndOr = this.ConditionAndOr, ConditionLabel = this.ConditionLabel };
            foreach (ConditionStatementControl csc in conditionStatement)
            {
                temp.Add(csc.copy(c));
            }
            c.conditionStatement = temp;
            return c;
        }
    }

}
