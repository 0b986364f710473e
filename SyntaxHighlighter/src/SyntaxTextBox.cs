/*
 * Draws its own copy of the visible text over a TextBox whose built-in text and background are
 * made transparent. Text and scroll changes only switch on a dispatcher timer, and each tick
 * switches it off and invalidates the visual. OnRender then builds a FormattedText of just the
 * visible lines and scans that text for tokens. It passes each token, with the shared
 * FormattedText, to the highlighting hook and draws the result at the first visible character.
 * RenderCache carries the visible range, text and last good draw position between renders.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TextTokenizer;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Threading;
using CommonWPF.Extensions;

namespace SyntaxHighlighter
{
	public partial class SyntaxTextBox
	{
		public static readonly DependencyProperty ForegroundProperty = DependencyProperty.Register( "Foreground", typeof( Brush ), typeof( SyntaxTextBox ), new PropertyMetadata( new SolidColorBrush( Colors.Black ) ) );
		public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Register( "Background", typeof( Brush ), typeof( SyntaxTextBox ), new PropertyMetadata( new SolidColorBrush( Colors.White ) ) );

		/// <summary>
		/// The callback gets tokens scanned from the visible text only, so any position a token
		/// carries is relative to that substring, not to Text.
		/// </summary>
		public static readonly DependencyProperty HighlightTokenActionProperty = DependencyProperty.Register( "HighlightTokenAction", typeof( Action<Token, FormattedText> ), typeof( SyntaxTextBox ) );

		/// <summary>
		/// Hides TextBox.Foreground so the inherited brush can stay transparent while this one
		/// colours the text drawn in OnRender.
		/// </summary>
		public new Brush Foreground
		{
			get { return (Brush)GetValue( ForegroundProperty ); }
			set { SetValue( ForegroundProperty, value ); }
		}

		public new Brush Background
		{
			get { return (Brush)GetValue( BackgroundProperty ); }
			set { SetValue( BackgroundProperty, value ); }
		}

		public Action<Token, FormattedText> HighlightTokenAction
		{
			get { return (Action<Token, FormattedText>)GetValue( HighlightTokenActionProperty ); }
			set { SetValue( HighlightTokenActionProperty, value ); }
		}

		protected Scanner Scanner { get; private set; }
		protected Token[] Tokens { get; private set; }
		internal RenderCache RenderCache { get; private set; }

		DispatcherTimer _renderTimer;

		public SyntaxTextBox()
		{
			// Transparent base brushes keep the TextBox's own glyphs and fill from showing,
			// leaving only what OnRender draws.
			base.Foreground = new SolidColorBrush( Colors.Transparent );
			base.Background = new SolidColorBrush( Colors.Transparent );

			RenderCache = new RenderCache();
			_renderTimer = new DispatcherTimer();
			// A one-tick interval defers the redraw to the next dispatcher pass, so several
			// changes before that pass share one render.
			_renderTimer.Interval = System.TimeSpan.FromTicks( 1 );
			_renderTimer.Tick += RenderTimerTick;

			InitializeComponent();

			Scanner = new Scanner();
			Scanner.Errors = new List<ScannerException>();

			AcceptsTab = true;
			AcceptsReturn = true;
			HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
			VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
			TextWrapping = System.Windows.TextWrapping.NoWrap;

			TextChanged += SyntaxTextBox_TextChanged;

			// The ScrollViewer exists only once the template is applied, so the scroll hook waits
			// for Loaded.
			this.ExecuteOnLoad( () => { this.FindChild<ScrollViewer>().ScrollChanged += sv_ScrollChanged; } );
		}

		void sv_ScrollChanged( object sender, ScrollChangedEventArgs e )
		{
			_renderTimer.IsEnabled = true;
		}

		void SyntaxTextBox_TextChanged( object sender, TextChangedEventArgs e )
		{
			_renderTimer.IsEnabled = true;
		}

		protected override void OnRender( DrawingContext drawingContext )
		{
			base.OnRender( drawingContext );

			// No lines, or a cached first line past the end (as after text shrinks), means layout
			// is not ready. The index is refreshed and the timer re-armed to retry, and nothing is
			// drawn.
			if( LineCount == 0 || LineCount <= RenderCache.FirstVisibleLineIndex )
			{
				RenderCache.FirstVisibleLineIndex = GetFirstVisibleLineIndex();
				if( !_renderTimer.IsEnabled )
				{
					_renderTimer.IsEnabled = true;
				}

				return;
			}


			// Clipping stops wide or long formatted text from painting outside the control.
			drawingContext.PushClip( new RectangleGeometry( new Rect( 0, 0, ActualWidth, ActualHeight ) ) );
			drawingContext.DrawRectangle( Background, null, new Rect( 0, 0, ActualWidth, ActualHeight ) );

			if( string.IsNullOrEmpty( Text ) )
				return;

			PrepareRendering();

			Point point = GetRenderPoint();

			drawingContext.DrawText( RenderCache.Text, point );
		}

		void RenderTimerTick( object sender, EventArgs e )
		{
			// Leaving the timer enabled while LineCount is 0 makes it keep ticking until layout
			// produces lines.
			if( LineCount == 0 )
				return;

			_renderTimer.IsEnabled = false;

			InvalidateVisual();
		}

		void PrepareRendering()
		{
			RenderCache.FirstVisibleLineIndex = GetFirstVisibleLineIndex();
			RenderCache.LastVisibleLineIndex = GetLastVisibleLineIndex();
			RenderCache.VisibleText = GetVisibleText();
			RenderCache.Text = GetFormattedText( RenderCache.VisibleText );

			Tokens = Scanner.Scan( RenderCache.VisibleText );

			foreach( var token in Tokens )
			{
				HighlightToken( token, RenderCache.Text );
			}
		}

		protected virtual void HighlightToken( Token Token, FormattedText FormattedText )
		{
			if( HighlightTokenAction != null )
				HighlightTokenAction( Token, FormattedText );
		}

		protected FormattedText GetFormattedText( string Text )
		{
			var formattedText = new FormattedText( Text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface( FontFamily.Source ), FontSize, Foreground );
			formattedText.Trimming = TextTrimming.None;

			switch( this.TextWrapping )
			{
				case TextWrapping.NoWrap:
					// One width per visible line, each the measured width of that line, makes
					// FormattedText break exactly where the TextBox lines break. For example,
					// lines measuring 40 and 120 give [40, 120].
					formattedText.SetMaxTextWidths( GetMaxTextWidths() );
					break;
				case TextWrapping.Wrap:
					formattedText.MaxTextWidth = ViewportWidth;
					break;
			}

			return formattedText;
		}

		double[] GetMaxTextWidths()
		{
			int firstVisibleLineIndex = RenderCache.FirstVisibleLineIndex;
			// Max keeps the array at least one long when the last index is -1 or below the first.
			int lastVisibleLineIndex = Math.Max( RenderCache.LastVisibleLineIndex, firstVisibleLineIndex );

			var widths = new double[lastVisibleLineIndex - firstVisibleLineIndex + 1];

			for( int lineIndex = firstVisibleLineIndex; lineIndex <= lastVisibleLineIndex; lineIndex++ )
			{
				var text = new FormattedText( GetLineText( lineIndex ), CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface( FontFamily.Source ), FontSize, new SolidColorBrush( Colors.Black ) );
				widths[lineIndex - firstVisibleLineIndex] = text.WidthIncludingTrailingWhitespace;
			}

			return widths;
		}

		protected string GetVisibleText()
		{
			if( string.IsNullOrEmpty( Text ) )
				return string.Empty;

			if( RenderCache.FirstVisibleLineIndex == -1 || RenderCache.LastVisibleLineIndex == -1 )
				return string.Empty;

			int start = GetCharacterIndexFromLineIndex( RenderCache.FirstVisibleLineIndex );
			// Runs from the first visible line's start through the last visible line's last
			// character. For example, a start of 10 and a last line starting at 30 with length 5
			// give (30+5-1)-10+1 = 25; the Min below clamps this to the text end.
			int length = ( GetCharacterIndexFromLineIndex( RenderCache.LastVisibleLineIndex ) + GetLineLength( RenderCache.LastVisibleLineIndex ) - 1 ) - start + 1;

			var lengthTillEnd = Text.Length - start;
			return Text.Substring( start, Math.Min( lengthTillEnd, length ) );
		}

		protected Point GetRenderPoint()
		{
			var firstCharIndex = GetCharacterIndexFromLineIndex( RenderCache.FirstVisibleLineIndex );
			var rect = GetRectFromCharacterIndex( firstCharIndex );

			// An infinite rect means layout is not ready, so the previous Location is reused.
			if( !double.IsInfinity( rect.Y ) )
				RenderCache.Location = new Point( rect.Left, rect.Top );

			return RenderCache.Location;
		}
	}
}
