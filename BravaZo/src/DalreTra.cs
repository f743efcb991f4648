/*
 * Combines a day counter and a 24-hour hours/minutes picker into one duration value, with a text
 * box that shows the day count plus a singular or plural unit label. The SetValue overloads and
 * the typed text in the text box both push values into the counter and the picker. Each change
 * there rebuilds the label and raises DHMValueChanged, so one SetValue call can fire that event
 * more than once. GetValue reads both parts back as total minutes. The Load handler must run
 * before typing in the days box, because it fills the key table that the key filter reads.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace BravaZo
{
    public partial class DalreTra : UserControl
    {
        public string Prop_HoursText 
        {
            get { return m_sHoursText; }
            // Changing the hours label rewrites the picker's format at once; "H" gives 24-hour
            // hours, so values 0 to 23 are shown.
            set 
            {   m_sHoursText = value;
                dtHoursMinutes.CustomFormat = "H '" + Prop_HoursText + "' m '" + Prop_MinutesText + "'";
            }
        }
        public string Prop_DaysText
        {
            get { return m_sDaysText; }
            set
            {
                m_sDaysText = value;
                // Calls the value-changed handler directly so the day text is rebuilt with the new
                // label; this also raises DHMValueChanged.
                numDays_ValueChanged(null, null);
            }
        }
        public string Prop_DayText
        {
            get { return m_sDayText; }
            set
            {
                m_sDayText = value;
                // Rebuilds the day text in the same way; this label is used only when the count is
                // exactly 1.
                numDays_ValueChanged(null, null);
            }
        }
        public string Prop_MinutesText
        {
            get { return m_sMinutesText; }
            set
            {
                m_sMinutesText = value;
                dtHoursMinutes.CustomFormat = "H '" + Prop_HoursText + "' m '" + Prop_MinutesText + "'";
            }
        }
        
        /// <summary>
        /// Used as a set of keys allowed in the days text box; the stored value 1 is never read,
        /// only key membership matters.
        /// </summary>
        private Hashtable m_htNumbers;
        private string m_sHoursText = "*hrs";
        private string m_sDaysText = "*days";
        private string m_sDayText = "*day";
        private string m_sMinutesText = "*min";
        // constructor
        public DalreTra()
        {
            // this call required by the form designer.
            InitializeComponent();
        } // end constructor

        #region Get/Set functions
        /// <summary>
        /// Attaches the same tooltip text to all three parts, so hovering anywhere on the control
        /// shows it.
        /// </summary>
        public void SetToolTip(ToolTip pToolTip, string sToolTip)
        {
            pToolTip.SetToolTip(this.numDays, sToolTip);
            pToolTip.SetToolTip(this.dtHoursMinutes, sToolTip);
            pToolTip.SetToolTip(this.tbDays, sToolTip);
        } // end SetToolTip

        public void SetValue(Int32 nDays, Int32 nHours, Int32 nMinutes)
        {
            try
            {
                // Only upper bounds are checked here; a negative day count is left to numDays,
                // which rejects it and sends control to the catch below.
                if (nDays > 9999999)
                {
                    throw new Exception("Days must be less than 9999999");
                }
                if (nHours > 23)
                {
                    throw new Exception("Hours must be less than 24");
                }
                if (nMinutes > 59)
                {
                    throw new Exception("Minutes must be less than 60");
                }

                // Only the time of day matters for the picker, so hours and minutes are added to a
                // fixed base date.
                DateTime dtSetValue = new DateTime(1900, 1, 1);
                dtSetValue = dtSetValue.AddHours(nHours);
                dtSetValue = dtSetValue.AddMinutes(nMinutes);

                numDays.Value = nDays;
                dtHoursMinutes.Value = dtSetValue;

                return;
            }
            catch (Exception exc)
            {
                // The rethrown exception carries the caught exception as its inner exception.
                throw new Exception("Days Hours Minutes Control SetValue(int,int,int) exception.", exc);
            } // end try/catch
        } // end SetValue

        /**
         * @param nMinutes is the actual TOTAL minutes, not just the hours or minutes part, but the whole thing in minutes
         * */
        public void SetValue(Int32 nMinutes)
        {
            try
            {
                // Splits a total by integer division, e.g. 1565 gives days 1565/60/24 = 1, hours
                // (1565-1440)/60 = 2, minutes 1565-120-1440 = 5.
                Int32 nDays = (nMinutes / 60) / 24;
                Int32 nHours = (nMinutes - (nDays * 24 * 60)) / 60;
                Int32 nMins = nMinutes - (nHours * 60) - (nDays * 24 * 60);
                
                DateTime dtSetValue = new DateTime(1900, 1, 1);
                dtSetValue = dtSetValue.AddHours(nHours);
                dtSetValue = dtSetValue.AddMinutes(nMins);

                if (nDays <= numDays.Maximum && nDays >= numDays.Minimum)
                {
                    // Setting 9999999 first means the next assignment is a real change whenever
                    // nDays differs from it, so ValueChanged fires and the day text is rebuilt
                    // even if the day count is unchanged.
                    numDays.Value = 9999999;
                    numDays.Value = nDays;
                    dtHoursMinutes.Value = dtSetValue;
                }
                else
                {
                    throw new Exception("Days Hours Minutes Control SetValue(int) out of range.");
                }
                return;
            }
            catch (Exception exc)
            {
                throw new Exception("Days Hours Minutes Control SetValue(int) exception.", exc);
            } // end try/catch
        } // end SetValue

        public void SetValue(DateTime dtSetValue)
        {
            try
            {
                TimeSpan stLength = dtSetValue - new DateTime(1900, 1, 1);

                // The day count is the whole days from the base date 1900-01-01 that the other
                // SetValue overloads give the picker. Counts above 9999999 are rejected; otherwise
                // the day count goes to numDays and the whole DateTime goes to the picker, whose
                // format shows only its hours and minutes.
                if (stLength.Days > 9999999)
                {
                    throw new Exception("Days must be less than 9999999");
                }
                numDays.Value = stLength.Days;
                dtHoursMinutes.Value = dtSetValue;

                return;
            }
            catch (Exception exc)
            {
                throw new Exception("Days Hours Minutes Control SetValue(DateTime) exception.", exc);
            } // end try/catch
        } // end SetValue

        /// <summary>
        /// Inverse of SetValue(int): 1 day, 2 hours and 5 minutes give 1440 + 120 + 5 = 1565.
        /// </summary>
        public Int32 GetValue()
        {
            Int32 nTotalMins = GetDays() * 24 * 60;
            nTotalMins += GetHours() * 60;
            nTotalMins += GetMinutes();

            return nTotalMins;
        } // end GetValue

        public Int32 GetDays()
        {
            return (Int32)numDays.Value;   
        } // end GetDays

        public Int32 GetHours()
        {
            // Reads the picker's hour of day, so the result is always 0 to 23.
            return dtHoursMinutes.Value.Hour;
        }

        public Int32 GetMinutes()
        {
            return dtHoursMinutes.Value.Minute;
        }
        #endregion

        #region Event functions
        // the load function
        private void DalreTra_Load(object sender, EventArgs e)
        {
            // Raises the designer's limit of 9999999; SetValue and tbDays_Leave still check
            // 9999999 themselves.
            numDays.Maximum = Int32.MaxValue;
            // Replaces the designer's format with the current labels and 24-hour "H" hours.
            dtHoursMinutes.CustomFormat = "H '" + Prop_HoursText + "' m '" + Prop_MinutesText + "'";

            // create the hashtable of numbers
            m_htNumbers = new Hashtable();
            m_htNumbers.Add(Keys.D0, 1);
            m_htNumbers.Add(Keys.D1, 1);
            m_htNumbers.Add(Keys.D2, 1);
            m_htNumbers.Add(Keys.D3, 1);
            m_htNumbers.Add(Keys.D4, 1);
            m_htNumbers.Add(Keys.D5, 1);
            m_htNumbers.Add(Keys.D6, 1);
            m_htNumbers.Add(Keys.D7, 1);
            m_htNumbers.Add(Keys.D8, 1);
            m_htNumbers.Add(Keys.D9, 1);
            m_htNumbers.Add(Keys.NumPad0, 1);
            m_htNumbers.Add(Keys.NumPad1, 1);
            m_htNumbers.Add(Keys.NumPad2, 1);
            m_htNumbers.Add(Keys.NumPad3, 1);
            m_htNumbers.Add(Keys.NumPad4, 1);
            m_htNumbers.Add(Keys.NumPad5, 1);
            m_htNumbers.Add(Keys.NumPad6, 1);
            m_htNumbers.Add(Keys.NumPad7, 1);
            m_htNumbers.Add(Keys.NumPad8, 1);
            m_htNumbers.Add(Keys.NumPad9, 1);
            m_htNumbers.Add(Keys.Back, 1);
            m_htNumbers.Add(Keys.Left, 1);
            m_htNumbers.Add(Keys.Right, 1);
            m_htNumbers.Add(Keys.Up, 1);
            m_htNumbers.Add(Keys.Down, 1);
            m_htNumbers.Add(Keys.Delete, 1);
            m_htNumbers.Add(Keys.Tab, 1);
            m_htNumbers.Add(Keys.Home, 1);
            m_htNumbers.Add(Keys.End, 1);

            // calculate the location of the date picker, make it start at x% of the width
            dtHoursMinutes.Size = new System.Drawing.Size(Convert.ToInt16(this.Size.Width * .572289156626506), dtHoursMinutes.Size.Height);
            // With the designer width of 165, the picker gets width 94 (165 × .5723 rounded) and
            // starts at x = 70 (165 × .4217 rounded).
            dtHoursMinutes.Location = new System.Drawing.Point(Convert.ToInt16(this.Size.Width * .42168674698795183), dtHoursMinutes.Location.Y);

            // The spinner sits at the text box's right edge, the text box is sized to end there,
            // and the panel ends where the picker begins, so the parts line up without a gap.
            numDays.Location = new System.Drawing.Point(tbDays.Size.Width, numDays.Location.Y);
            tbDays.Size = new System.Drawing.Size(numDays.Location.X, tbDays.Size.Height);
            panel1.Size = new System.Drawing.Size(dtHoursMinutes.Location.X, panel1.Size.Height);
        } // end dhm_load

        // when the days change, it refreshes
        private void numDays_ValueChanged(object sender, EventArgs e)
        {
            // Singular label only for exactly 1; 0 and larger counts use the plural label.
            if (numDays.Value == 1)
            {
                tbDays.Text = numDays.Value.ToString() + " " + Prop_DayText;
            }
            else
            {
                tbDays.Text = numDays.Value.ToString() + " " + Prop_DaysText;
            }
            OnValueChanged();
        } // end numDays_ValChged

        // stops crazy characters from being put into the field of the numeric in the days part
        private void tbDays_KeyDown(object sender, KeyEventArgs e)
        {
            // Digits, editing and navigation keys pass; every key that is not in the table filled
            // on Load is dropped.
            if (!m_htNumbers.Contains(e.KeyCode))
            {
                e.SuppressKeyPress = true;
                return;
            }

            // Shift with a digit would type a symbol, so every Shift combination is dropped except
            // Shift+Tab, which moves focus backwards.
            if (e.Modifiers == Keys.Shift && e.KeyCode != Keys.Tab)
            {
                e.SuppressKeyPress = true;
                return;
            }
        } // end tbDays_KeyDown

        // keeps only the digits of the typed text and applies them as the days value
        private void tbDays_Leave(object sender, EventArgs e)
        {
            try
            {
                String sFixed = "";

                Hashtable htNumbers = new Hashtable();
                htNumbers.Add('0', 1);
                htNumbers.Add('1', 1);
                htNumbers.Add('2', 1);
                htNumbers.Add('3', 1);
                htNumbers.Add('4', 1);
                htNumbers.Add('5', 1);
                htNumbers.Add('6', 1);
                htNumbers.Add('7', 1);
                htNumbers.Add('8', 1);
                htNumbers.Add('9', 1);

                // The box also holds the unit label written by numDays_ValueChanged, e.g. "12
                // days", so only digit characters are kept, giving "12".
                for (Int32 i = 0; i < this.tbDays.Text.Length; ++i)
                {
                    if (htNumbers.Contains(this.tbDays.Text[i]))
                    {
                        sFixed += this.tbDays.Text[i];
                    }
                }

                Int32 nValue = 0;
                // An empty result, e.g. a cleared box, becomes 0 days.
                if (sFixed.Length > 0)
                {
                    // A digit string too long for Int32 leaves 0, so it is reset like other counts
                    // above 9999999.
                    Int32.TryParse(sFixed, out nValue);
                }
                if (nValue <= 9999999)
                {
                    this.numDays.Value = nValue;
                }
                else
                {
                    // Counts above 9999999 are reset to 0 instead of being clamped; either
                    // assignment rebuilds the label when the value changes.
                    this.numDays.Value = 0;
                }
            }
            catch (Exception exc)
            {
                throw new Exception("Days Hours Minutes Control Exception tbDays_Leave", exc);
            }
        }
        // when the hours and minutes changes, it refreshes
        private void dtHoursMinutes_ValueChanged(object sender, EventArgs e)
        {
            // Hour and minute edits raise the same event as day changes, so subscribers see every
            // change to either part.
            OnValueChanged();
        } // end dtHM_ValChg
  
        #endregion

        #region Value Changed Event Handler
        public delegate void ValueChangedHandler(object sender);
        /// <summary>
        /// Raised with this control as sender; subscribers call GetValue or the Get functions to
        /// read the new duration.
        /// </summary>
        public event ValueChangedHandler DHMValueChanged;

        protected virtual void OnValueChanged()
        {
            // Nothing is raised when no handler is attached, such as during the designer's
            // initialization.
            if (DHMValueChanged != null)
            {
                this.DHMValueChanged(this);
            }
        }
        #endregion
    }
}
