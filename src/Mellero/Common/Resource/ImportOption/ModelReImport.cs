/*
 * A Windows Forms dialog that collects the options for re-importing a model. A caller seeds it
 * with init, shows it, and then reads the choices through the getters or through the Option
 * snapshot. The scale box is enabled only while Optimize is checked: init sets this once, and the
 * CheckedChanged handler keeps it in step after that. init does not touch the Sync stamp materials
 * box.
 */
using System.Windows.Forms;

namespace Mellero.Common.Resource.ImportOption
{
    /// <summary>
    /// The options dialog of a model re-import: optimise (and the scale that then applies), fit the
    /// stamps' collision, rebuild the materials and sync the stamps' materials.
    /// </summary>
    public class ModelReImport : Form
    {
        public class ReImportOption
        {
            public bool Optimize;
            public float Scale;
            public bool Fit;
            public bool UpdateMaterial;
            public bool SyncStampMaterial;
        }

        private readonly CheckBox optimize = new CheckBox { Text = "Optimize", AutoSize = true };
        /// <summary>
        /// Minimum stays at its default of 0, so a Value below 0 or above 1000000 makes the Value
        /// setter throw.
        /// </summary>
        private readonly NumericUpDown scale = new NumericUpDown { DecimalPlaces = 3, Increment = 0.1M, Maximum = 1000000M };
        private readonly CheckBox fit = new CheckBox { Text = "Fit stamp collision", AutoSize = true };
        private readonly CheckBox updateMaterial = new CheckBox { Text = "Update materials", AutoSize = true };
        private readonly CheckBox syncStampMaterial = new CheckBox { Text = "Sync stamp materials", AutoSize = true };

        public ModelReImport()
        {
            // Each button's DialogResult closes a modal dialog with that result when it is
            // clicked.
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            var panel = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, Padding = new Padding(8) };
            panel.Controls.AddRange(new Control[] { optimize, new Label { Text = "Scale", AutoSize = true }, scale, fit, updateMaterial, syncStampMaterial, ok, cancel });
            Controls.Add(panel);
            Text = "Re-import";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = MinimizeBox = false;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            // Enter acts as OK and Escape acts as Cancel.
            AcceptButton = ok;
            CancelButton = cancel;
            // The scale applies only to an optimised model.
            optimize.CheckedChanged += (s, e) => scale.Enabled = optimize.Checked;
        }

        public void init(bool inOptimize, float inScale, bool inFit, bool inUpdateMaterial)
        {
            optimize.Checked = inOptimize;
            // This is set directly because CheckedChanged only fires on a change. If optimize
            // already held inOptimize, the handler would not run and the enabled state could be
            // stale.
            scale.Enabled = inOptimize;
            // A scale outside 0 to 1000000 throws here.
            scale.Value = (decimal)inScale;
            fit.Checked = inFit;
            updateMaterial.Checked = inUpdateMaterial;
        }

        public bool isOptimize() { return optimize.Checked; }
        public float getScale() { return (float)scale.Value; }
        public bool getFitStampCollision() { return fit.Checked; }
        public bool forceUpdateMaterial() { return updateMaterial.Checked; }
        public bool getSyncStampMaterial() { return syncStampMaterial.Checked; }

        /// <summary>
        /// Each get builds a new ReImportOption from the controls' current state.
        /// </summary>
        public ReImportOption Option
        {
            get
            {
                return new ReImportOption { Optimize = isOptimize(), Scale = getScale(), Fit = getFitStampCollision(), UpdateMaterial = forceUpdateMaterial(), SyncStampMaterial = getSyncStampMaterial() };
            }
        }
    }
}
