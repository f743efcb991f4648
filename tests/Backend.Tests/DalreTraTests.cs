/*
 * Tests DalreTra, a control that holds a span as days, hours and minutes. The tests go through its
 * setters, its getters and its days text box. Each test runs on a control already placed on a
 * shown form. The days box's private Leave handler is reached by reflection.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using BravaZo;
using Xunit;

namespace Backend.Tests
{
    public class DalreTraTests
    {
        // Runs the test on a DalreTra placed on a shown form, so that its Load handler has run.
        private static void WithLoadedControl(Action<DalreTra, TextBox> test)
        {
            using (Form form = new Form())
            {
                DalreTra dalreTra = new DalreTra();
                form.Controls.Add(dalreTra);
                form.Show();
                dalreTra.Prop_DayText = "day";
                dalreTra.Prop_DaysText = "days";
                test(dalreTra, (TextBox)dalreTra.Controls.Find("tbDays", true)[0]);
            }
        }

        [Fact]
        public void SetValue_SplitsMinutesAndDateTime_AndRejectsHour24()
        {
            WithLoadedControl((dalreTra, tbDays) =>
            {
                // 1565 minutes is 1440 + 125, that is one day, two hours and five minutes, so the
                // box shows the singular text.
                dalreTra.SetValue(1565);
                Assert.Equal(new[] { 1, 2, 5, 1565 }, new[] { dalreTra.GetDays(), dalreTra.GetHours(), dalreTra.GetMinutes(), dalreTra.GetValue() });
                Assert.Equal("1 day", tbDays.Text);

                dalreTra.SetValue(new DateTime(1900, 1, 2, 3, 4, 0));
                Assert.Equal(new[] { 1, 3, 4 }, new[] { dalreTra.GetDays(), dalreTra.GetHours(), dalreTra.GetMinutes() });

                // Hour 24 is one past the last hour of a day.
                Assert.Throws<Exception>(() => dalreTra.SetValue(0, 24, 0));
            });
        }

        [Fact]
        public void DaysBox_KeepsOnlyDigitsOnLeave_AndResetsACountTooLongForInt32()
        {
            WithLoadedControl((dalreTra, tbDays) =>
            {
                // The handler is private, so Invoke calls it as the event would, with the box as
                // sender.
                MethodInfo leave = typeof(DalreTra).GetMethod("tbDays_Leave", BindingFlags.Instance | BindingFlags.NonPublic);
                tbDays.Text = "12 days";
                leave.Invoke(dalreTra, new object[] { tbDays, EventArgs.Empty });
                Assert.Equal(12, dalreTra.GetDays());

                // Eleven digits exceed Int32.MaxValue (2147483647), so the expected count falls
                // back to 0.
                tbDays.Text = "12345678901 days";
                leave.Invoke(dalreTra, new object[] { tbDays, EventArgs.Empty });
                Assert.Equal(0, dalreTra.GetDays());
            });
        }
    }
}
