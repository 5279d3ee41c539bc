/*
 * Image control that shows a grey-scale, dimmed copy of its picture while disabled and the
 * original while enabled. Each new outside Source is kept as the coloured copy, converted to Gray8
 * for the greyed copy, and turned into a 60%-opacity image-brush mask. UpdateImage then swaps
 * Source and OpacityMask between the two sets whenever IsEnabled changes. Because the control
 * writes Source and OpacityMask itself, bindings on them are moved at initialization onto private
 * mySource and myOpacityMask properties, whose callbacks forward new values into Source and
 * OpacityMask.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using System.ComponentModel;
using System.Windows.Data;
using System.IO;

namespace BRANELOR.Cyrarex.Util
{
    public class GreyableImage : Image 
    {
        #region Private members

        /// <summary>
        /// The coloured and greyed fields hold the control's own values; OnPropertyChanged compares
        /// by reference against them to tell its own writes from outside ones.
        /// </summary>
        private ImageSource greyedImageSource = null;
        private ImageSource coloredImageSource = null;
        private Brush greyedOpacityMask = null;
        private Brush coloredOpacityMask = null;
        private Binding sourceBinding;
        private Binding opacityBinding;

        #endregion

        #region Dependency properties
        /// <summary>
        /// Private target for a relocated Source binding; its callback assigns Source, which then
        /// goes through OnPropertyChanged like any outside value.
        /// </summary>
        static readonly DependencyProperty mySourceProperty =
            DependencyProperty.Register("mySource", typeof(ImageSource), typeof(GreyableImage), new PropertyMetadata(new PropertyChangedCallback(OnSourcePropertyChanged)));

        private ImageSource BoundSource
        {
            get { return (ImageSource)GetValue(mySourceProperty); }
            set { SetValue(mySourceProperty, value); }
        }

        private static void OnSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GreyableImage g = d as GreyableImage;
            if (null != g)
            {
                g.Source = e.NewValue as ImageSource;
            }
        }


        /// <summary>
        /// Private target for a relocated OpacityMask binding, forwarded the same way into
        /// OpacityMask.
        /// </summary>
        static readonly DependencyProperty myOpacityMaskProperty =
            DependencyProperty.Register("myOpacityMask", typeof(Brush), typeof(GreyableImage), new PropertyMetadata(new PropertyChangedCallback(OnOpacityMaskPropertyChanged)));

        private Brush BoundOpacityMask
        {
            get { return (Brush)GetValue(myOpacityMaskProperty); }
            set { SetValue(myOpacityMaskProperty, value); }
        }

        private static void OnOpacityMaskPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GreyableImage g = d as GreyableImage;
            if (null != g)
            {
                g.OpacityMask = e.NewValue as Brush;
            }
        }


        #endregion

        #region Public Constructor
        public GreyableImage()
        {
            // With Stretch.None and pixel snapping, the image is drawn at its natural size on the
            // device pixel grid.
            SnapsToDevicePixels = true;
            UseLayoutRounding = true;
            Stretch = Stretch.None;
        }

        public GreyableImage(string sourceUri)
            : this()
        {
            // Load the original image
            try
            {
                // A load failure is swallowed, leaving the control with no Source.
                Source = new BitmapImage(GetUriFromUriString(sourceUri));
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region Overrides

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Runs after markup has applied its bindings, so they exist to be relocated.
            ResolveBindings();
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.Property.Name.Equals("IsEnabled"))
            {
                // An enable change swaps immediately between the already prepared sets.
                UpdateImage();
            }
            else if (e.Property.Name.Equals("Source") &&
                !Object.ReferenceEquals(Source, greyedImageSource) && !Object.ReferenceEquals(Source, coloredImageSource))
            {
                // UpdateImage only ever writes one of the stored copies, so its own writes skip
                // this branch. The swap is queued at Background priority instead of running here,
                // so Source is not reassigned while its own change is still being processed.
                CreateGreyScaleImage();
                CreateDisableOpacityMask();
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => this.UpdateImage()));
            }
            else if (e.Property.Name.Equals("OpacityMask") &&
                !Object.ReferenceEquals(this.OpacityMask, greyedOpacityMask) && !Object.ReferenceEquals(this.OpacityMask, coloredOpacityMask))
            {
                // An outside mask becomes the enabled mask; the disabled mask stays derived from
                // the image.
                coloredOpacityMask = this.OpacityMask;
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => this.UpdateImage()));
            }

            base.OnPropertyChanged(e);
        }

        private void ResolveBindings()
        {
            // Assigning Source locally would replace a binding on Source, so the binding is moved
            // to mySource and forced OneWay. UpdateImage can then write Source without losing the
            // binding or pushing the greyed image back to the data source.
            if (BindingOperations.IsDataBound(this, Image.SourceProperty))
            {
                sourceBinding = BindingOperations.GetBinding(this, Image.SourceProperty);
                BindingOperations.ClearBinding(this, Image.SourceProperty);
                Binding b = DuplicateBinding(sourceBinding);
                b.Mode = BindingMode.OneWay;
                this.SetBinding(mySourceProperty, b);
            }

            if (BindingOperations.IsDataBound(this, Image.OpacityMaskProperty))
            {
                opacityBinding = BindingOperations.GetBinding(this, Image.OpacityMaskProperty);
                BindingOperations.ClearBinding(this, Image.OpacityMaskProperty);
                Binding b = DuplicateBinding(opacityBinding);
                b.Mode = BindingMode.OneWay;
                this.SetBinding(myOpacityMaskProperty, b);
            }
        }

        private void CreateGreyScaleImage()
        {
            // Both start as the original, and a null Source clears them. If conversion fails or
            // returns early, the disabled state shows the colour image under the dimming mask.
            greyedImageSource = coloredImageSource = Source;
            if (null == Source)
                return;

            // Any exception leaves the greyed copy equal to the original.
            try
            {
                BitmapSource bitmap;
                // A BitmapSource is used directly; a DrawingImage is rendered at its own size at
                // 96 DPI; anything else is turned into a string by its type converter and reloaded
                // as a BitmapImage.
                if (greyedImageSource is BitmapSource)
                    bitmap = greyedImageSource as BitmapSource;
                else if (greyedImageSource is DrawingImage)
                {
                    int width = (int)greyedImageSource.Width;
                    int height = (int)greyedImageSource.Height;
                    // Sizes are truncated to whole pixels, so a width of 0.7 becomes 0 and the
                    // colour image is kept.
                    if (0 == width || 0 == height)
                        return;
                    bitmap = new RenderTargetBitmap(width, height, 96d, 96d, PixelFormats.Default);
                    DrawingVisual drawingvisual = new DrawingVisual();
                    DrawingContext drawingcontext = drawingvisual.RenderOpen();
                    drawingcontext.DrawImage(greyedImageSource, new Rect(new Size(greyedImageSource.Width, greyedImageSource.Height)));
                    drawingcontext.Close();
                    (bitmap as RenderTargetBitmap).Render(drawingvisual);
                }
                else
                {
                    string path = System.ComponentModel.TypeDescriptor.GetConverter(greyedImageSource).ConvertTo(greyedImageSource, typeof(string)) as string;
                    bitmap = new BitmapImage(GetUriFromUriString(path));
                }

                // Gray8 has no alpha channel; the disabled opacity mask, built from the coloured
                // image, restores the picture's transparent areas.
                greyedImageSource = new FormatConvertedBitmap(bitmap, PixelFormats.Gray8, null, 0);
            }
            catch (Exception)
            {
            }
        }

        private void CreateDisableOpacityMask()
        {
            // The mask takes its alpha from the coloured image at 0.6 opacity, so a fully opaque
            // pixel shows at 60% and a transparent one stays hidden.
            greyedOpacityMask = new ImageBrush(coloredImageSource);
            greyedOpacityMask.Opacity = 0.6;
        }

        /// <summary>
        /// Public so callers can reapply the state; it assigns whichever set matches IsEnabled.
        /// </summary>
        public void UpdateImage()
        {
            if (IsEnabled)
            {
                Source = coloredImageSource;
                OpacityMask = coloredOpacityMask;
            }
            else
            {
                Source = greyedImageSource;
                OpacityMask = greyedOpacityMask;
            }
        }

        /// <summary>
        /// Absolute URIs are kept. Anything else is made relative under /Resources/Images/ after
        /// leading separators are trimmed, so "/open.png" becomes "/Resources/Images/open.png". A
        /// null string throws at TrimStart; both callers catch exceptions.
        /// </summary>
        private Uri GetUriFromUriString(string url)
        {
            Uri u = null;
            if (!Uri.TryCreate(url, UriKind.Absolute, out u))
            {
                string rootPath = @"/Resources/Images/";
                url = rootPath + url.TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                u = new Uri(url, UriKind.Relative);
            }
            return u;
        }

        /// <summary>
        /// Copies only the settings listed here. Source is preferred over RelativeSource and then
        /// ElementName, because a Binding accepts only one of them; validation rules are added by
        /// reference.
        /// </summary>
        private Binding DuplicateBinding(Binding origBinding)
        {
            Binding destBinding = new Binding();

            destBinding.Path = origBinding.Path;
            if (null != origBinding.Source)
            {
                destBinding.Source = origBinding.Source;
            }
            else if (null != origBinding.RelativeSource)
            {
                destBinding.RelativeSource = origBinding.RelativeSource;
            }
            else if (null != origBinding.ElementName)
            {
                destBinding.ElementName = origBinding.ElementName;
            }

            destBinding.Mode = origBinding.Mode;
            destBinding.TargetNullValue = origBinding.TargetNullValue;
            destBinding.UpdateSourceTrigger = origBinding.UpdateSourceTrigger;
            destBinding.ValidatesOnDataErrors = origBinding.ValidatesOnDataErrors;
            destBinding.ValidatesOnExceptions = origBinding.ValidatesOnExceptions;
            foreach (var v in origBinding.ValidationRules)
            {
                destBinding.ValidationRules.Add(v);
            }
            destBinding.FallbackValue = origBinding.FallbackValue;
            destBinding.Converter = origBinding.Converter;
            destBinding.ConverterCulture = origBinding.ConverterCulture;
            destBinding.ConverterParameter = origBinding.ConverterParameter;

            return destBinding;
        }

        #endregion
    }
}
