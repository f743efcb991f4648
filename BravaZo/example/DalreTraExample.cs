/*
 * Shows one DalreTra duration control on a small form, with English unit labels and a start
 * value of 1 day, 2 hours and 5 minutes; the label below it shows GetValue() in total minutes
 * each time DHMValueChanged fires.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using BravaZo;

namespace DalreTraExample
{
    public class ExampleForm : Form
    {
        private DalreTra dalreTra = new DalreTra();
        private Label lblValue = new Label();

        public ExampleForm()
        {
            Text = "DalreTra example";
            ClientSize = new Size(260, 70);
            dalreTra.Location = new Point(10, 10);
            dalreTra.Size = new Size(240, 20);
            lblValue.Location = new Point(10, 40);
            lblValue.AutoSize = true;
            dalreTra.DHMValueChanged += delegate(object sender) { lblValue.Text = "Total minutes: " + dalreTra.GetValue(); };
            Controls.Add(dalreTra);
            Controls.Add(lblValue);

            dalreTra.Prop_DayText = "day";
            dalreTra.Prop_DaysText = "days";
            dalreTra.Prop_HoursText = "hrs";
            dalreTra.Prop_MinutesText = "min";
            dalreTra.SetValue(1565);
        }

        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new ExampleForm());
        }
    }
}
