/*
 * Provides a DataGridView text column whose empty cells paint a gray hint string while they are
 * not being edited. The column stores the hint and pushes it into its DataGridViewHintCell
 * template, and both Clone overrides carry the hint over to copies. The cell paints its normal
 * content first and then draws the hint on top. When editing starts it uses
 * HintTextBoxEditingControl, resets the text color and starts with empty text if the value is null
 * or empty.
 */
using System;
using System.Drawing;
using System.Windows.Forms;


    public class DataGridViewHintColumn : DataGridViewTextBoxColumn
    {
        private string _hintText = "請輸入...";

        public DataGridViewHintColumn() : base()
        {
            this.CellTemplate = new DataGridViewHintCell();
        }

        public string HintText
        {
            get { return _hintText; }
            set
            {
                // Null becomes an empty string, which Paint treats as no hint; only the template
                // is updated here, not cells that already exist.
                _hintText = value ?? string.Empty;
                if (this.CellTemplate is DataGridViewHintCell cellTemplate)
                {
                    cellTemplate.HintText = _hintText;
                }
            }
        }

        public override object Clone()
        {
            var clone = base.Clone() as DataGridViewHintColumn;
            if (clone != null)
            {
                // Assigning through the setter sets the clone's field and also its template's
                // hint.
                clone.HintText = this.HintText;
            }
            return clone;
        }
    }

    public class DataGridViewHintCell : DataGridViewTextBoxCell
    {
        public string HintText { get; set; } = string.Empty;

        public override Type EditType => typeof(HintTextBoxEditingControl);

        public override object Clone()
        {
            // The grid clones the template to make the cells of new rows, so copying HintText here
            // gives every row the hint.
            var cell = base.Clone() as DataGridViewHintCell;
            if (cell != null)
            {
                cell.HintText = this.HintText;
            }
            return cell;
        }

        protected override void Paint(Graphics graphics,
            Rectangle clipBounds, Rectangle cellBounds, int rowIndex,
            DataGridViewElementStates cellState, object value,
            object formattedValue, string errorText,
            DataGridViewCellStyle cellStyle,
            DataGridViewAdvancedBorderStyle advancedBorderStyle,
            DataGridViewPaintParts paintParts)
        {
            // The base content is drawn first so that the hint is drawn over the background and
            // not hidden by it.
            base.Paint(graphics, clipBounds, cellBounds, rowIndex, cellState, value, formattedValue,
                       errorText, cellStyle, advancedBorderStyle, paintParts);

            // A cell that is not in a grid, such as the template, has no edit state to check, so
            // it draws no hint.
            if (this.DataGridView == null) return;

            // The formatted text is used first, with value.ToString() as the fallback, so a value
            // of 0 counts as "0" and not as empty.
            string displayText = formattedValue as string;
            if (displayText == null && value != null)
            {
                displayText = value.ToString();
            }

            bool isEmpty = string.IsNullOrEmpty(displayText);

            // The hint is hidden only in the cell being edited, found by matching the current
            // cell's row and column to this cell.
            bool isEditing = this.DataGridView.IsCurrentCellInEditMode &&
                             this.DataGridView.CurrentCellAddress.Y == rowIndex &&
                             this.DataGridView.CurrentCellAddress.X == this.ColumnIndex;

            if (isEmpty && !isEditing && !string.IsNullOrEmpty(HintText))
            {
                var hintColor = Color.Gray;
                var textBounds = cellBounds;
                // Insets the hint inside the padding plus 2 px on each side; for example,
                // Padding.Left 3 and Right 3 give X + 5 and Width - 10.
                textBounds.X += cellStyle.Padding.Left + 2;
                textBounds.Y += cellStyle.Padding.Top;
                textBounds.Width -= (cellStyle.Padding.Left + cellStyle.Padding.Right + 4);
                textBounds.Height -= (cellStyle.Padding.Top + cellStyle.Padding.Bottom);

                // EndEllipsis cuts off a hint that is too wide and ends it with an ellipsis.
                TextRenderer.DrawText(
                    graphics,
                    HintText,
                    cellStyle.Font,
                    textBounds,
                    hintColor,
                    TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
            }
        }

        public override void InitializeEditingControl(int rowIndex, object initialFormattedValue,
            DataGridViewCellStyle dataGridViewCellStyle)
        {
            base.InitializeEditingControl(rowIndex, initialFormattedValue, dataGridViewCellStyle);

            if (this.DataGridView?.EditingControl is HintTextBoxEditingControl editingControl)
            {
                // Sets normal text color in the editor, whatever color the cell shows.
                editingControl.ForeColor = SystemColors.ControlText;
                if (this.Value == null || string.IsNullOrEmpty(this.Value.ToString()))
                {
                    // An empty or null value starts the editor with empty text.
                    editingControl.Text = string.Empty;
                }
            }
        }
    }
