using System;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Controls;

namespace BRANELOR.Cyrarex.Util
{
    public abstract class DragAdvisorBase : IDragSourceAdvisor
    {
        private String m_frameworkElementFormat;
        private FrameworkElement _sourceElement;

        public DragAdvisorBase()
        {
            // This is the default data format key under which the serialized element is stored.
            // Drop targets have to look for the same key.
            FrameworkElementFormat = "BRANELOR.Cyrarex.Util";
        }

        public virtual String FrameworkElementFormat
        {
           get { return m_frameworkElementFormat;  }
           set { m_frameworkElementFormat = value; }
        }

        /// <summary>
        /// XamlWriter.Save turns the element into a XAML string, and that string is what travels in
        /// the drag data.
        /// </summary>
        public virtual Object SerializeFrameworkElement(FrameworkElement draggedElement)
        {
            return XamlWriter.Save(draggedElement);
        }

        public virtual FrameworkElement SourceElement
        {
            get { return _sourceElement;  }
            set { _sourceElement = value; }
        }

        /// <summary>
        /// Gets the effects supported by the drag
        /// </summary>
        public virtual DragDropEffects SupportedEffects
        {
            get { return DragDropEffects.Copy | DragDropEffects.Move; }
        }

        /// <summary>
        /// Get the object containing the dragged data
        /// </summary>
        /// <param name="draggedElement">The item being dragged</param>
        /// <returns></returns>
        public DataObject GetDataObject(FrameworkElement draggedElement)
        {
            DataObject data = new DataObject();

            // The serialized element is stored first, so user data in the same format replaces it
            // in the loop below.
            data.SetData(this.FrameworkElementFormat, 
                this.SerializeFrameworkElement(draggedElement));

            IDataObject userData = GetUserData(draggedElement);
            if (userData != null)
            {
                foreach (string format in userData.GetFormats())
                {
                    data.SetData(format, userData.GetData(format));
                }
            }

            return data;
        }

        /// <summary>
        /// Give the advisor a chance to finish the drag
        /// </summary>
        /// <param name="draggedElement">The UIElement being dragged</param>
        /// <param name="data">DataObject being transferred</param>
        public virtual void FinishDrag(FrameworkElement draggedElement,
            DataObject data, DragDropEffects finalEffects, bool isDropSuccessful = true)
        { }

        /// <summary>
        /// Given the element the user pressed the mouse button down on and a
        /// flag indicating whether the item is draggable, determine if the item
        /// is draggable
        /// </summary>
        /// <param name="draggedElement">
        /// UIElement (typically a Panel) that the mouse was pressed on
        /// </param>
        /// <returns>true if the element is draggable, false otherwise</returns>
        public virtual bool IsDraggable(FrameworkElement draggedElement)
        {
            // The base advisor allows no drags. A derived class has to override this to enable
            // dragging.
            return false;
        }

        /// <summary>
        /// Get the element that should be considered the 
        /// container for the drag
        /// </summary>
        /// <returns>the element to drag</returns>
        public virtual FrameworkElement GetTopContainer()
        {
            // This assumes the application has a main window. If MainWindow or its content is
            // missing, or the content is not a FrameworkElement, the result is null.
            return Application.Current.MainWindow.Content as FrameworkElement;
        }

        // Get the element to actually drag. This is useful in cases like a
        // tree view, where depending on where you grab an item you will want
        // to drag different elements.
        public virtual FrameworkElement GetDraggedElement(FrameworkElement dragEventSource, FrameworkElement dragEventOriginalSource)
        {
            return dragEventSource;
        }

        /// <summary>
        /// Get the object containing the dragged data
        /// </summary>
        /// <param name="draggedElement">The item being dragged</param>
        /// <returns></returns>
        public virtual IDataObject GetUserData(FrameworkElement draggedElement)
        {
           return null;
        }
    }
}
