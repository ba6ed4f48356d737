namespace DorviLin.API.NetClient.Gui.Common
{
    /// <summary>
    /// A combo box item whose text comes from ToString and whose value is Value.
    /// </summary>
    public class ComboBoxItemValue
    {
        public string Value { get; set; }
        public string Text { get; set; }

        public override string ToString()
        {
            return this.Text;
        }
    }
}
