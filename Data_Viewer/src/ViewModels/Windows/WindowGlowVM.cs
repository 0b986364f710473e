/*
 * Holds the glow colour, border brush, border thickness and glow radius of a window so that a view
 * can bind to them. Every setter raises PropertyChanged with the property's name, even when the
 * new value equals the old one. Both constructors start from a border thickness of 2 and a glow
 * radius of 0.
 */
using System.ComponentModel;
using System.Windows.Media;

namespace Data_Viewer.ViewModels.Windows
{
    public class WindowGlowVM : INotifyPropertyChanged
    {
        // Fields
        private Color _color;
        private SolidColorBrush _borderBrush;
        private int _borderThickness;
        private int _glowRadius;

        // Properties
        public Color GlowColor
        {
            get { return _color; }
            set
            {
                _color = value;
                OnPropertyChanged("GlowColor");
            }
        }

        public SolidColorBrush BorderBrush
        {
            get { return _borderBrush; }
            set
            {
                _borderBrush = value;
                OnPropertyChanged("BorderBrush");
            }
        }

        public int BorderThickness
        {
            get { return _borderThickness; }
            set
            {
                _borderThickness = value;
                OnPropertyChanged("BorderThickness");
            }
        }

        public int GlowRadius
        {
            get { return _glowRadius; }
            set
            {
                _glowRadius = value;
                OnPropertyChanged("GlowRadius");
            }
        }

        // Constructors
        public WindowGlowVM()
        {
            // The colour constructor chains here first, so these defaults always apply before any
            // colours are set.
            BorderThickness = 2;
            GlowRadius = 0;
        }

        /// <summary>
        /// Wraps BorderColor in a new SolidColorBrush. The parameterless constructor leaves
        /// GlowColor at default(Color), which is transparent with every channel zero, and leaves
        /// BorderBrush null.
        /// </summary>
        public WindowGlowVM(Color GlowColor, Color BorderColor) : this()
        {
            this.GlowColor = GlowColor;
            BorderBrush = new SolidColorBrush(BorderColor);
        }

        // INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string PropName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(PropName));
            }
        }
    }
}
