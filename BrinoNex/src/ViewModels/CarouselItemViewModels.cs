/*
 * Declares eleven content-page view models and one progress-marker view model, all with empty
 * bodies. Their only state is the IsSelected flag inherited from SelectableListBoxItemBase, so
 * being distinct types is the only thing that separates one carousel page from another.
 */
namespace BrinoNex.ViewModels
{
    public class CarouselContentItem1ViewModel : SelectableListBoxItemBase
    {

    }

    public class CarouselContentItem2ViewModel : SelectableListBoxItemBase
    {

    }

    public class CarouselContentItem3ViewModel : SelectableListBoxItemBase
    {

    }

    public class CarouselContentItem4ViewModel : SelectableListBoxItemBase
    {

    }

    public class CarouselContentItem5ViewModel : SelectableListBoxItemBase
    {

    }

    public class CarouselContentItem6ViewModel : SelectableListBoxItemBase
    {

    }

    public class CarouselContentItem7ViewModel : SelectableListBoxItemBase
    {

    }

    public class CarouselContentItem8ViewModel : SelectableListBoxItemBase
    {

    }

    public class CarouselContentItem9ViewModel : SelectableListBoxItemBase
    {

    }

    public class CarouselContentItem10ViewModel : SelectableListBoxItemBase
    {

    }

    public class CarouselContentItem11ViewModel : SelectableListBoxItemBase
    {
        
    }

    /// <summary>
    /// CarouselViewModel creates one of these markers per content page, and the selected marker
    /// decides which page is shown.
    /// </summary>
    public class CarouselProgressItemViewModel : SelectableListBoxItemBase
    {

    }
}
