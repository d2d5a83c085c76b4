using System;
using System.Drawing;
using LorvoRa;

namespace SSMXProtocol
{
	/// <summary>
	/// <para>DESCRIPTION:</para>
	/// <para>   Describes a single vertex in a Lane.  A set of Nodes is used by a Lane to form a complete path, and
	///          therefore, a sensed area in the image.</para>
	/// </summary>
	public class Node
	{
		#region Member Variables

		private float		   _width;			// Lane width in feet

		private int[]		   _attachedPaths;

		/// <summary>
		/// The image-space location of the node.  This is the anchor of the node.
		/// </summary>
		private FPoint		   _point;

		#endregion // Member Variables

		#region Constructor and Destructor

		/// <summary>
		/// Default constructor.  Initializes the location and sets both attached paths to 255.
		/// </summary>
		public Node()
		{
			_point = new FPoint();
			// Both slots, 0 for top and 1 for bottom, start at 255.
			_attachedPaths = new int[] { 255, 255 };
		}

		#endregion

		#region Properties

		/// <summary>
		/// Image path(s) if attached to another node of one of the images.
		/// </summary>
		/// <value>0 for top and 1 for bottom.</value>
		public int[] AttachedPaths
		{
			// Stores the given array itself, so later changes by the caller also change this node.
			set { _attachedPaths = value; }
			get { return _attachedPaths; }
		}

		/// <summary>
		/// Gets the invalidation Rectangle for the node.
		/// </summary>
		/// <value>The invalidation rect.</value>
		public Rectangle InvalidationRect
		{
			get
			{
				// The padded width is truncated once and used for both offset and size, e.g. width
				// 10.7 gives a side of 14 offset by 7.
				FPoint ellipseLocation = EllipseLocation(Location, (int)(_width + 4f));
				return new Rectangle((int)ellipseLocation.X, (int)ellipseLocation.Y, (int)(_width + 4f), (int)(_width + 4f));
			}
		}

		/// <summary>
		/// Gets or sets the coordinates of a node -- the anchor of the Node object.
		/// </summary>
		/// <value>An FPoint representing the node coordinates.</value>
		public FPoint Location
		{
			get { return _point; }
			set { _point = value; }
		}

		/// <summary>
		/// Gets or sets the width of the lane represented by this node.
		/// </summary>
		/// <value>The width in feet.</value>
		public float  Width
		{
			get { return _width; }
			set { _width = value; }
		}
		
		#endregion // Properties
		
		#region Other Methods

		/// <summary>
		/// Method for determining if this node is the same as another node.
		/// </summary>
		/// <param name="compare">The node to compare to.</param>
		/// <returns>True if they are the same - false otherwise.</returns>
		public bool CompareTo(Node compare)
		{
			// check locations
			if (_point.X != compare.Location.X || _point.Y != compare.Location.Y || _width != compare.Width)
				return false;

			// check attached paths
			for (int i = 0; i < _attachedPaths.Length; i++)
				if (_attachedPaths[i] != compare.AttachedPaths[i])
					return false;
			return true;
		}

		/// <summary>
		/// Method for determining if this node is the same as another node within a tolerance.
		/// </summary>
		/// <param name="compare">The node to compare to.</param>
		/// <param name="toleranceFt">The tolerance (+/-) in feet between the two nodes.</param>
		/// <returns>True if they are the same - false otherwise.</returns>
		public bool CompareTo(Node compare, double toleranceFt)
		{
			// check locations
			if (_point.X < (compare.Location.X - toleranceFt) || _point.X > (compare.Location.X + toleranceFt) ||
				_point.Y < (compare.Location.Y - toleranceFt) || _point.Y > (compare.Location.Y + toleranceFt))
				return false;

			// check attached paths
			for (int i = 0; i < _attachedPaths.Length; i++)
				if (_attachedPaths[i] != compare.AttachedPaths[i])
					return false;
			return true;
		}

		/// <summary>
		/// Method for determining whether or not the supplied point falls within the node's hit rectangle.
		/// </summary>
		/// <param name="pt">The coordinates to test.</param>
		/// <returns>True if node contains the specified point.</returns>
		public bool Contains(FPoint pt)
		{
			FPoint p = EllipseLocation(_point, 8);
			// The hit square is a fixed 9 units wide, starting 4 units left of and above the
			// anchor, and never depends on Width.
			System.Drawing.Rectangle ptRect = new System.Drawing.Rectangle(p.Point.X, p.Point.Y, 9, 9);
			return ptRect.Contains(pt.Point);
		}
		
		/// <summary>
		/// Method for copying a node.
		/// </summary>
		/// <returns>A new copy of the node.</returns>
		public Node Copy()
		{
			Node nodeCopy = new Node();
			nodeCopy.Location = new FPoint(_point.X, _point.Y);
			nodeCopy.Width = _width;
			// A fresh array is made so the copy never shares attached paths with this node.
			nodeCopy.AttachedPaths = new int[_attachedPaths.Length];
			for (int i = 0; i < _attachedPaths.Length; i++)
				nodeCopy.AttachedPaths[i] = _attachedPaths[i];
			return nodeCopy;
		}

		/// <summary>
		/// Calculates the rectangle that should surround the ellipse drawing that represents a node.
		/// This ensures that the ellipse is centered on the node coordinates.
		/// </summary>
		/// <param name="point">Node coordinates.</param>
		/// <param name="width">Node width.</param>
		/// <returns>The rectangle encompassing the "ellipse" representing the node.</returns>
		public static FPoint EllipseLocation(FPoint point, int width)
		{
			// Integer division truncates odd widths, so width 9 shifts the anchor by 4 on each
			// axis, the same as width 8.
			return new FPoint(point.X - width/2, point.Y - width/2);
		}

		#endregion
	}
}
