/*
 * Holds one saved configuration: an ID, user name, save name, description, date, default flag and
 * a collection of ControlList panels. Each property setter raises PropertyChanged only when the
 * value actually changes, so bound views refresh. Copy builds an independent object with a new
 * panel collection, while CopyValues overwrites this instance in place and shares the source's
 * collection. Equals compares only ID, IsDefault, UserName and Description. A static Random
 * instance is exposed for callers.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using BrinoRix.Services;
using Newtonsoft.Json;

namespace BrinoRix.Model
{
    public class ConfigurationModel : INotifyPropertyChanged
    {
        private int id;
        private bool isDefault;
        /// <summary>
        /// These strings start out null; Equals treats two null values as equal.
        /// </summary>
        private string saveName;
        private string userName;
        private string description;
        private DateTime date;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling setter's name, so the properties pass no argument,
        /// and the null-conditional invoke skips raising when nothing is subscribed.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName= "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }




        /// <summary>
        /// Starts as an empty collection rather than null, so Copy can enumerate it on a freshly
        /// constructed object.
        /// </summary>
        private ObservableCollection<ControlList> controlPanels = new ObservableCollection<ControlList>();

        public ConfigurationModel() { }

        /// <summary>
        /// Creates a deep copy of this object
        /// </summary>
        /// <returns></returns>
        public ConfigurationModel Copy()
        {
            // A new collection is built so that adding or removing panels on the copy never
            // touches this object's collection, and each element comes from that panel's own
            // copy(true).
            ObservableCollection<ControlList> controlObjs = new ObservableCollection<ControlList>();
            foreach (var controlObj in ControlPanels)
            {
                controlObjs.Add(controlObj.copy(true));
            }

            var newConfig = new ConfigurationModel()
            {
                ID = this.ID,
                UserName = this.UserName,
                SaveName = this.SaveName,
                Date = this.Date,
                Description = this.Description,
                ControlPanels = controlObjs,
                IsDefault = this.IsDefault
            };

            return newConfig;
        }
        /// <summary>
        /// Checks if a configuration and its control panels are the same. Ignoring control panel name. 
        /// </summary>
        /// <param name="cm"></param>
        /// <returns></returns>
        public bool Equals(ConfigurationModel cm)
        {
            //Global properties
            if (cm.ID != this.ID)
            {
                return false;
            }
            if (cm.IsDefault != this.IsDefault)
            {
                return false;
            }
            // string.Equals compares ordinal values, so case differences count, and null versus
            // empty text does not match.
            if (!string.Equals(cm.UserName, this.UserName))
            {
                return false;
            }
            if (!string.Equals(cm.Description, this.Description))
            {
                return false;
            }
            return true; //nothing was false
        }

        /// <summary>
        /// Copies all values in current object with given values
        /// </summary>
        /// <param name="cm"></param>
        public void CopyValues(ConfigurationModel cm)
        {
            // Values go through the setters one by one, so a subscriber receives a separate
            // PropertyChanged for each property that differs.
            this.ID = cm.ID;
            this.UserName = cm.UserName;
            this.SaveName = cm.SaveName;
            this.Date = cm.Date;
            this.Description = cm.Description;
            // Unlike Copy, this assigns the same collection reference, so later panel edits made
            // through either object are visible through both.
            this.ControlPanels = cm.ControlPanels;
            this.IsDefault = cm.IsDefault;
        }

        public override string ToString()
        {
            // A null part concatenates as empty text: UserName "admin" with a null SaveName gives
            // "admin - ".
            return UserName + " - " + SaveName;
        }

        //Random id generator
        public static Random UniqueId = new Random(); 

        public ObservableCollection<ControlList> ControlPanels
        {
            get => controlPanels;
            set
            {
                // This is a reference comparison. Assigning a different collection notifies even
                // if its items match. Adding or removing items in the current collection raises no
                // PropertyChanged here, because ObservableCollection reports those through its own
                // CollectionChanged.
                if (value != controlPanels)
                {
                    controlPanels = value;
                    NotifyPropertyChanged();
                }
            }
        }
        public int ID
        {
            get => id;
            set
            {
                // Comparing first means PropertyChanged fires only on a real change, so a fresh
                // object whose ID is already 0 raises nothing when given 0.
                if (value != id)
                {
                    id = value;
                    NotifyPropertyChanged();
                }
            }
        }
        public bool IsDefault
        {
            get => isDefault;
            set
            {
                if (value != isDefault)
                {
                    isDefault = value;
                    NotifyPropertyChanged();
                }
            }
        }
        public string SaveName
        {
            get => saveName;
            set
            {
                if (value != saveName)
                {
                    saveName = value;
                    NotifyPropertyChanged();
                }
            }
        }
        public string UserName
        {
            get => userName;
            set
            {
                if (value != userName)
                {
                    userName = value;
                    NotifyPropertyChanged();
                }
            }
        }
        public string Description
        {
            get => description;
            set
            {
                if (value != description)
                {
                    description = value;
                    NotifyPropertyChanged();
                }
            }
        }
        public DateTime Date
        {
            get => date;
            set
            {
                // DateTime equality compares ticks only, so the same tick count with a different
                // Kind counts as unchanged and raises nothing.
                if (value != date)
                {
                    date = value;
                    NotifyPropertyChanged();
                }
            }
        }

    }
}
