namespace QuaroVio.Pages
{
    /// <summary>
    /// Attached Margin for a card: setting MarginEffect.Margin on a view gives the view that margin.
    /// </summary>
    public static class MarginEffect
    {
        public static readonly BindableProperty MarginProperty = BindableProperty.CreateAttached(
            "Margin",
            typeof(Thickness),
            typeof(MarginEffect),
            default(Thickness),
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                if (bindable is View view)
                    view.Margin = (Thickness)newValue;
            });

        public static Thickness GetMargin(BindableObject view) => (Thickness)view.GetValue(MarginProperty);

        public static void SetMargin(BindableObject view, Thickness value) => view.SetValue(MarginProperty, value);
    }
}
