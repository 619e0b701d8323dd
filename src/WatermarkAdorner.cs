/*
 * Shows watermark content at half opacity over a Control through the adorner layer. The adorner
 * ignores hit tests, so clicks reach the control. Its visibility follows the control's IsVisible.
 * The adorned element must be a Control, because the Control property casts to it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using Binding = System.Windows.Data.Binding;

public class WatermarkAdorner : Adorner {
    private readonly ContentPresenter _contentPresenter;

    public WatermarkAdorner(UIElement adornedElement, object watermark) : base(adornedElement) {
        IsHitTestVisible = false;

        _contentPresenter = new ContentPresenter {
            Content = watermark,
            Margin = new Thickness(Control.Margin.Left + Control.Padding.Left, Control.Margin.Top + Control.Padding.Top,
                0, 0),
            Opacity = .5
        };

        // Item controls other than ComboBox show the watermark centered instead of at the top
        // left.
        if ( Control is ItemsControl && !(Control is ComboBox) ) {
            _contentPresenter.VerticalAlignment = VerticalAlignment.Center;
            _contentPresenter.HorizontalAlignment = HorizontalAlignment.Center;
        }

        var visibleBinding = new Binding("IsVisible") {
            Source = adornedElement, Converter = new BooleanToVisibilityConverter()
        };
        SetBinding(VisibilityProperty, visibleBinding);
    }

    /// <summary>
    /// There is exactly one visual child; GetVisualChild returns it for any index.
    /// </summary>
    protected override int VisualChildrenCount {
        get { return 1; }
    }

    private Control Control {
        get { return (Control) AdornedElement; }
    }

    protected override Visual GetVisualChild(int index) {
        return _contentPresenter;
    }

    /// <summary>
    /// Takes the control's rendered size, whatever the constraint, so the watermark covers the
    /// whole control.
    /// </summary>
    protected override Size MeasureOverride(Size constraint) {
        _contentPresenter.Measure(Control.RenderSize);
        return Control.RenderSize;
    }

    protected override Size ArrangeOverride(Size finalSize) {
        _contentPresenter.Arrange(new Rect(finalSize));
        return finalSize;
    }
}
