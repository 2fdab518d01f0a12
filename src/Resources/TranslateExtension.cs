namespace QuaroVio.Resources
{
    /// <summary>
    /// {resources:Translate Key} in XAML: the string resource Key in the app's language.
    /// </summary>
    [ContentProperty(nameof(Text))]
    public class TranslateExtension : IMarkupExtension<string>
    {
        public string Text { get; set; }

        public string ProvideValue(IServiceProvider serviceProvider) => LocalizationResourceManager.GetString(Text);

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }
}
