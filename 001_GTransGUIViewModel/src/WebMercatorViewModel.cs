/*
 * Lets the user interface edit a Web Mercator projection's earth radius. The value passes straight
 * through to the domain object held in GTransObject, and replacing that object moves the
 * DomainModelPropertyChanged subscription. The indexer reports a message when the radius is not
 * positive.
 */
using GTransCLR;

using Prop = Properties;

namespace GTransGUI.ViewModel
{
  public class WebMercatorViewModel : CoordinateOperatorViewModel
  {
    private WebMercator _webMercator;

    public WebMercatorViewModel(GTransViewModelService viewModelService, WebMercator webMercator) : base(viewModelService, webMercator)
    {
      Initialize();
    }

    public WebMercator WebMercator
    {
      get
      {
        // The as cast returns null when GTransObject is unset or of another type, which the
        // setter's null checks rely on.
        return GTransObject as WebMercator;
      }
      set
      {
        // The setter stores the value in the underlying object that the getter reads.
        if (WebMercator != value)
        {
          // The handler is detached from the old object before it is replaced and attached to the
          // new one after, so exactly one domain object reports changes here.
          if (WebMercator != null)
            WebMercator.PropertyChanged -= DomainModelPropertyChanged;
          GTransObject = value;
          OnPropertyChanged(nameof(WebMercator));
          if (WebMercator != null)
            WebMercator.PropertyChanged += DomainModelPropertyChanged;
        }
      }
    }


    public override string ClassName { get { return "WebMercator"; } }

    public double EarthRadius
    {
      get
      {
        return WebMercator.EarthRadius;
      }

      set
      {
        WebMercator.EarthRadius = value;
        OnPropertyChanged(nameof(EarthRadius));
      }
    }

    private void Initialize()
    {

    }

    public override string DisplayName
    {
      get { return Prop.ResourceKeys.WebMercator; }
    }

    public override string this[string columnName]
    {
      get
      {
        System.Text.StringBuilder name = new System.Text.StringBuilder();
        if (string.IsNullOrEmpty(columnName) || (columnName == nameof(EarthRadius)))
        {
          // A radius of 0 or below gives the positive-value message. A column name other than
          // empty or EarthRadius returns null, since there is no other rule.
          if (EarthRadius <= 0)
            name.Append(Properties.Resource.CreateEnterPositiveValue + "\n");
        }
        // The trailing "\n" is stripped before the message is returned.
        if (name.Length > 0)
          return name.Remove(name.Length - 1, 1).ToString();
        return null;
      }
    }
  }
}
