#pragma warning disable 1591

namespace PrileFen.Properties
{
    using System;
    

    [Xamarin.Forms.ContentPropertyAttribute("Text")]
    public class TranslateExtension : Xamarin.Forms.Xaml.IMarkupExtension {
        
        public string Text
        {
            get;
            set;
        }
        
        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if(this.Text == null) {
                return null;
            }
            return Resources.ResourceManager.GetString(Text, new System.Globalization.CultureInfo(PrileFen.Helpers.Settings.Language));
        }
    }
}
#pragma warning restore 1591
