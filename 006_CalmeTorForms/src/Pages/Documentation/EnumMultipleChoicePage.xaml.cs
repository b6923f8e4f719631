/*
 * Holds the code-behind for a page whose layout is built by InitializeComponent, plus a template
 * selector that maps each tile view model to a display template. The selector tests the item's
 * runtime type against the tile classes in a fixed order and returns the matching template
 * property, falling back to TextTemplate.
 */
using CalmeTor.Core.ViewModels.Documentation.Mios;
using CalmeTor.Forms.Attributes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalmeTor.Forms.Pages.Documentation
{
	public partial class EnumMultipleChoicePage : ContentPage
	{
		public EnumMultipleChoicePage()
		{
			InitializeComponent();
		}
	}

	public class MioDataTemplateSelector : DataTemplateSelector
    {
		/// <summary>
		/// Each template must be assigned before selection runs; an unassigned one makes
		/// OnSelectTemplate return null for its tile type.
		/// </summary>
		public DataTemplate TextTemplate { get; set; }
		public DataTemplate TextMultilineTemplate { get; set; }
		public DataTemplate IntTemplate { get; set; }
		public DataTemplate DateTemplate { get; set; }
        public DataTemplate TimeTemplate { get; set; }
		public DataTemplate ChildTemplate { get; set; }
		public DataTemplate BoolTemplate { get; set; }
		public DataTemplate ComboboxTemplate { get; set; }
		public DataTemplate MultiChoiceTemplate { get; set; }
		public DataTemplate MultipleChoiceEnumTemplate { get; set; }
		public DataTemplate PhoneNumberTemplate { get; set; }
		public DataTemplate PickerRadioTemplate { get; set; }
		public DataTemplate InfoButtonTemplate { get; set; }
		public DataTemplate ConsultingtopicslistTemplate { get; set; }
		public DataTemplate PdfViewerTemplate { get; set; }
		public DataTemplate LabelTemplate { get; set; }
		public DataTemplate TextFormatedTemplate { get; set; }
		public DataTemplate BlobTemplate { get; set; }

		/// <summary>
		/// The tests use "is", so the first match wins: a tile class deriving from a type tested
		/// earlier gets that earlier template. New tile types need a branch placed ahead of any
		/// base type they extend.
		/// </summary>
		protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
			// BaseTextTile is checked first, so it and every subclass of it get TextTemplate.
			if (item is BaseTextTile)
			{
				return TextTemplate;
			}
			else if (item is TextMultilineTile)
			{
				return TextMultilineTemplate;
			}
			else if (item is ChildTileWrapper)
			{
				return ChildTemplate;
            }
			else if (item is DateTile)
			{
				return DateTemplate;
			}
			else if (item is IntTile)
			{
                return IntTemplate;
            }
			else if (item is MultipleChoiceEnumTile)
			{
                return MultipleChoiceEnumTemplate;
            }
			else if (item is BoolTile)
			{
				return BoolTemplate;
            }
			else if (item is TimeTile)
			{
                return TimeTemplate;
            }
			else if (item is ComboboxTile)
			{
                return ComboboxTemplate;
            }
            else if (item is MultiChoiceTile)
			{
                return MultiChoiceTemplate;
            }
			else if (item is PickerRadioTile)
			{
				return PickerRadioTemplate;
			}
			else if (item is PhoneNumberTile)
			{
				return PhoneNumberTemplate;
			}
			else if (item is InfoButtonTile)
			{
				return InfoButtonTemplate;
			}
			else if (item is LabelTile)
			{
				return LabelTemplate;
            }
			else if (item is ConsultingTopicsListButtonTile)
			{
                return ConsultingtopicslistTemplate;
            }
			else if (item is PdfViewerTile)
			{
                return PdfViewerTemplate;
            }
			else if (item is TextFormatedTile)
			{
                return TextFormatedTemplate;
            }
			else if (item is BlobTile)
			{
                return BlobTemplate;
            }

			// This is reached by any unlisted type and by a null item, since "is" is false for
			// null. Such items display with the text template rather than failing.
			return TextTemplate;

		}
    }
}
