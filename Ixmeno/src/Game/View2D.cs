using Ixmeno.Geometry.Dim2;
using Ixmeno.Graphics;
using Ixmeno.Input;

namespace Ixmeno.Game
{
	/// <remarks />
	public class View2D
	{
		private Vector viewOffset=new Vector(0, 0);
		private float zoom=1;
		private float minZoom=1;
		private float maxZoom=1;

		private Display dis;
		private Mouse mouse;
		private Keyboard keyboard;

		private Vector untCursorLoc;
		private Rect untScreenRect;

		private Key panLeftKey=Key.Left;
		private Key panRightKey=Key.Right;
		private Key panUpKey=Key.Up;
		private Key panDownKey=Key.Down;
		private Key zoomInKey=Key.Equals;
		private Key zoomOutKey=Key.Minus;

		private bool useMousePan=true;
		private bool useMouseWheelZoom=true;
		private bool useKeyboardPan=true;
		private bool useKeyboardZoom=true;

		private Vector scrollSpeed;
		private float zoomSpeed;

		/// <remarks />
		public View2D(Display dis, Mouse mouse, Keyboard keyboard,
			Vector scrollSpeed, float zoomSpeed)
		{
			this.dis=dis;
			this.mouse=mouse;
			this.keyboard=keyboard;
			this.scrollSpeed=scrollSpeed;
			this.zoomSpeed=zoomSpeed;
		}

		/// <remarks />
		public virtual void Reset()
		{
			viewOffset.X=0;
			viewOffset.Y=0;
			zoom=1;
		}

		/// <remarks />
		public void SetViewTransform()
		{
			Matrix mtxView=Matrix.Identity;
			mtxView=mtxView.AddTransform(Matrix.Translation((Ixmeno.Geometry.Dim3.Vector)viewOffset));
			mtxView=mtxView.AddTransform(Matrix.Scaling(new Ixmeno.Geometry.Dim3.Vector(zoom, zoom, 1)));
			dis.State.ViewTransform=mtxView;

			untCursorLoc=(Vector)dis.UntransformVector((Ixmeno.Geometry.Dim3.Vector)(Vector)mouse.Location);
			Vector untBaseLoc=(Vector)dis.UntransformVector((Ixmeno.Geometry.Dim3.Vector)new Vector(0, 0));
			Vector untMaxLoc=(Vector)dis.UntransformVector(
				(Ixmeno.Geometry.Dim3.Vector)(new Vector(0, 0)+(Vector)dis.ScreenSize));
			untScreenRect.Left=untBaseLoc.X;
			untScreenRect.Right=untMaxLoc.X;
			untScreenRect.Top=untBaseLoc.Y;
			untScreenRect.Bottom=untMaxLoc.Y;
		}

		/// <summary>
		/// Handle panning and zooming.
		/// </summary>
		public virtual void Input(float deltaTime)
		{
			System.Drawing.Size scrSize=dis.ScreenSize;
#if !PocketPC
			//pan with arrow keys
			if (useKeyboardPan)
			{
				if (keyboard.KeyIsDown(panLeftKey))
					viewOffset.X+=scrollSpeed.X*deltaTime/zoom;
				if (keyboard.KeyIsDown(panRightKey))
					viewOffset.X-=scrollSpeed.X*deltaTime/zoom;
				if (keyboard.KeyIsDown(panUpKey))
					viewOffset.Y+=scrollSpeed.Y*deltaTime/zoom;
				if (keyboard.KeyIsDown(panDownKey))
					viewOffset.Y-=scrollSpeed.Y*deltaTime/zoom;
			}

			//zoom with plus/minus keys
			if (useKeyboardZoom)
			{
				if (keyboard.KeyIsDown(zoomOutKey))
				{
					Vector pt=untScreenRect.Center;
					zoom-=zoomSpeed*deltaTime;
					CenterOnPoint(pt);
				}

				if (keyboard.KeyIsDown(zoomInKey))
				{
					Vector pt=untScreenRect.Center;
					zoom+=zoomSpeed*deltaTime;
					CenterOnPoint(pt);
				}
			}
#endif

			//pan with mouse
			if (useMousePan && !dis.Windowed)
			{
				if (mouse.Location.X<=0)
					viewOffset.X+=scrollSpeed.X*deltaTime/zoom;
				if (mouse.Location.X>=scrSize.Width-1)
					viewOffset.X-=scrollSpeed.X*deltaTime/zoom;
				if (mouse.Location.Y<=0)
					viewOffset.Y+=scrollSpeed.Y*deltaTime/zoom;
				if (mouse.Location.Y>=scrSize.Height-1)
					viewOffset.Y-=scrollSpeed.Y*deltaTime/zoom;
			}

			//zoom with mousewheel
			if (useMouseWheelZoom)
			{
				if ((new IntRect(new System.Drawing.Point(0, 0), scrSize)).Contains(mouse.Location))
				{
					if (mouse.RelativeWheelPos<0)
					{
						zoom-=3*zoomSpeed;
						CenterOnPoint(untCursorLoc, (Vector)mouse.Location);
					}
					if (mouse.RelativeWheelPos>0)
					{
						zoom+=3*zoomSpeed;
						CenterOnPoint(untCursorLoc, (Vector)mouse.Location);
					}
				}
			}

			if (keyboard.KeyWasPressed(Key.F1))
			{
				Reset();
			}

			boundView();
		}
		
		/// <inheritdoc cref="CenterOnPoint(Vector,Vector)" />
		public void CenterOnPoint(Vector pointOnMap)
		{
			CenterOnPoint(pointOnMap, (Vector)dis.ScreenSize/2);
		}

		/// <summary>
		/// Center the view such that, with the current zoom factor,
		/// the given map point will appear at the given screen point.
		/// Typically used for centering on a player or the map point being zoomed on.
		/// </summary>
		public void CenterOnPoint(Vector pointOnMap, Vector pointOnScreen)
		{
			boundView();

			viewOffset.X=-pointOnMap.X+(int)(pointOnScreen.X+0.5)/zoom;
			viewOffset.Y=-pointOnMap.Y+(int)(pointOnScreen.Y+0.5)/zoom;
			boundView();
		}

		/// <remarks />
		public Vector ViewOffset
		{
			get
			{
				return viewOffset;
			}
			set
			{
				viewOffset=value;
				boundView();
			}
		}
		/// <remarks />
		public float Zoom
		{
			get
			{
				return zoom;
			}
			set
			{
				zoom=value;
				boundView();
			}
		}
		/// <remarks />
		public float MinZoom
		{
			get
			{
				return minZoom;
			}
			set
			{
				minZoom=value;
			}
		}
		/// <remarks />
		public float MaxZoom
		{
			get
			{
				return maxZoom;
			}
			set
			{
				maxZoom=value;
			}
		}
		/// <remarks />
		public Vector UntransformedCursorLoc
		{
			get
			{
				return untCursorLoc;
			}
		}
		/// <remarks />
		public Rect UntransformedScreenRect
		{
			get
			{
				return untScreenRect;
			}
		}
		/// <remarks />
		public Key PanLeftKey
		{
			get
			{
				return panLeftKey;
			}
			set
			{
				panLeftKey=value;
			}
		}
		/// <remarks />
		public Key PanRightKey
		{
			get
			{
				return panRightKey;
			}
			set
			{
				panRightKey=value;
			}
		}
		/// <remarks />
		public Key PanUpKey
		{
			get
			{
				return panUpKey;
			}
			set
			{
				panUpKey=value;
			}
		}
		/// <remarks />
		public Key PanDownKey
		{
			get
			{
				return panDownKey;
			}
			set
			{
				panDownKey=value;
			}
		}
		/// <remarks />
		public Key ZoomInKey
		{
			get
			{
				return zoomInKey;
			}
			set
			{
				zoomInKey=value;
			}
		}
		/// <remarks />
		public Key ZoomOutKey
		{
			get
			{
				return zoomOutKey;
			}
			set
			{
				zoomOutKey=value;
			}
		}
		/// <remarks />
		public bool UseMousePan
		{
			get
			{
				return useMousePan;
			}
			set
			{
				useMousePan=value;
			}
		}
		/// <remarks />
		public bool UseMouseWheelZoom
		{
			get
			{
				return useMouseWheelZoom;
			}
			set
			{
				useMouseWheelZoom=value;
			}
		}
		/// <remarks />
		public bool UseKeyboardPan
		{
			get
			{
				return useKeyboardPan;
			}
			set
			{
				useKeyboardPan=value;
			}
		}
		/// <remarks />
		public bool UseKeyboardZoom
		{
			get
			{
				return useKeyboardZoom;
			}
			set
			{
				useKeyboardZoom=value;
			}
		}
		/// <remarks />
		public Vector ScrollSpeed
		{
			get
			{
				return scrollSpeed;
			}
			set
			{
				scrollSpeed=value;
			}
		}
		/// <remarks />
		public float ZoomSpeed
		{
			get
			{
				return zoomSpeed;
			}
			set
			{
				zoomSpeed=value;
			}
		}
		
		private void boundView()
		{
			if (zoom<minZoom)
			{
				zoom=minZoom;
				return;
			}
			if (zoom>maxZoom)
			{
				zoom=maxZoom;
				return;
			}
		}
	}
}
