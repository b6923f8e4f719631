/*
 * Contract for cells whose label width can be read and assigned.
 */
namespace CalmeTor.Forms.Controls
{
    public interface ILabelSizableCell
    {
        double LabelWidth { get; set; }
    }
}
