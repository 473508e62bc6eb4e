// Stand-in for the maker's native drawing library (Qdraw: C3dGmodel, C3dGeometry) and its WinForms preview control
// QmdControl: not the library. A static geometry model (the stand-in's CGmModel XML, as the unit's GmModel holds it
// in base64) is read with NativeXml and drawn as lines in plan view (X to the right, Y up), scaled to the control.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace Qdraw
{
	public enum viewMode
	{
		vmPlan,
	}

	/// <summary>A static geometry model as 3D line segments (mm).</summary>
	public class C3dGmodel
	{
		internal readonly List<double[]> m_segments = new List<double[]>();

		/// <summary>Reads the model's XML from the stream (a memory stream whole, whatever its position). False when
		/// it is not a geometry model.</summary>
		public unsafe bool setGmModel(Stream stream)
		{
			byte[] bytes;
			if (stream is MemoryStream memory)
				bytes = memory.ToArray();
			else
				using (MemoryStream rest = new MemoryStream())
				{
					stream.CopyTo(rest);
					bytes = rest.ToArray();
				}
			CGmModel* gm;
			try
			{
				gm = NativeXml.Read<CGmModel>(Encoding.UTF8.GetString(bytes));
			}
			catch (Exception)
			{
				return false;
			}
			m_segments.Clear();
			for (int i = 0; i < gm->boxCount; i++)
				AddBox(gm->box[i]);
			for (int i = 0; i < gm->cylCount; i++)
			{
				qmd_cyl c = gm->cyl[i];
				AddCircle(c.x, c.y, c.z, c.nx, c.ny, c.nz, c.diameter / 2, 0, 360);
				AddCircle(c.x + c.nx * c.height, c.y + c.ny * c.height, c.z + c.nz * c.height, c.nx, c.ny, c.nz, c.diameter / 2, 0, 360);
			}
			for (int i = 0; i < gm->circleCount; i++)
			{
				qmd_circle c = gm->circle[i];
				AddCircle(c.x, c.y, c.z, c.nx, c.ny, c.nz, c.radius, 0, 360);
			}
			for (int i = 0; i < gm->circular_arcCount; i++)
			{
				qmd_circular_arc a = gm->circular_arc[i];
				AddCircle(a.x, a.y, a.z, a.nx, a.ny, a.nz, a.radius, a.startAngle, a.endAngle);
			}
			for (int i = 0; i < gm->polylineCount; i++)
			{
				qmd_polyline p = gm->polyline[i];
				for (int k = 1; k < p.pointCount; k++)
					m_segments.Add(new[] { p.point[k - 1].x, p.point[k - 1].y, p.point[k - 1].z, p.point[k].x, p.point[k].y, p.point[k].z });
			}
			for (int i = 0; i < gm->connectionpointCount; i++)
			{
				qmd_connectionpoint c = gm->connectionpoint[i];
				double t = c.locTheta * Math.PI / 180, f = c.locPhi * Math.PI / 180;
				double x = c.locR * Math.Sin(t) * Math.Cos(f), y = c.locR * Math.Sin(t) * Math.Sin(f), z = c.locR * Math.Cos(t);
				double r = Math.Max(c.dim1, c.dim2) / 2;
				m_segments.Add(new[] { x - r, y, z, x + r, y, z });
				m_segments.Add(new[] { x, y - r, z, x, y + r, z });
			}
			NativeXml.Free(gm);
			return true;
		}

		private void AddBox(qmd_box b)
		{
			double[] n = { b.nx, b.ny, b.nz }, a = { b.ax, b.ay, b.az };
			double[] w = { n[1] * a[2] - n[2] * a[1], n[2] * a[0] - n[0] * a[2], n[0] * a[1] - n[1] * a[0] };
			double[][] corners = new double[8][];
			for (int i = 0; i < 8; i++)
			{
				double l = (i & 1) != 0 ? b.length : 0, d = (i & 2) != 0 ? b.width : 0, h = (i & 4) != 0 ? b.height : 0;
				corners[i] = new[] { b.x + a[0] * l + w[0] * d + n[0] * h, b.y + a[1] * l + w[1] * d + n[1] * h, b.z + a[2] * l + w[2] * d + n[2] * h };
			}
			for (int i = 0; i < 8; i++)
				for (int bit = 1; bit < 8; bit <<= 1)
					if ((i & bit) == 0)
						m_segments.Add(new[] { corners[i][0], corners[i][1], corners[i][2], corners[i | bit][0], corners[i | bit][1], corners[i | bit][2] });
		}

		/// <summary>An arc (degrees) around the centre in the plane normal to n, as 10° chords.</summary>
		private void AddCircle(double x, double y, double z, double nx, double ny, double nz, double radius, double start, double end)
		{
			double[] u = Math.Abs(nz) < 0.9 ? new[] { -ny, nx, 0.0 } : new[] { 1.0, 0.0, 0.0 };
			double len = Math.Sqrt(u[0] * u[0] + u[1] * u[1] + u[2] * u[2]);
			u = new[] { u[0] / len, u[1] / len, u[2] / len };
			double[] v = { ny * u[2] - nz * u[1], nz * u[0] - nx * u[2], nx * u[1] - ny * u[0] };
			int steps = Math.Max(1, (int)Math.Ceiling(Math.Abs(end - start) / 10));
			double[] last = null;
			for (int i = 0; i <= steps; i++)
			{
				double angle = (start + (end - start) * i / steps) * Math.PI / 180;
				double c = Math.Cos(angle) * radius, s = Math.Sin(angle) * radius;
				double[] p = { x + u[0] * c + v[0] * s, y + u[1] * c + v[1] * s, z + u[2] * c + v[2] * s };
				if (last != null)
					m_segments.Add(new[] { last[0], last[1], last[2], p[0], p[1], p[2] });
				last = p;
			}
		}
	}

	/// <summary>The picture of a model.</summary>
	public class C3dGeometry
	{
		internal C3dGmodel m_model;

		public void setPictureModel(C3dGmodel model)
		{
			m_model = model;
		}
	}
}

namespace BelviLix.Plugins.Application.DorsaNia.Controls
{
	using Qdraw;

	/// <summary>The preview control: a panel filling its host that draws the geometry's lines.</summary>
	public class QmdControl : Panel
	{
		private viewMode m_mode;

		public QmdControl(UserControl host)
		{
			Dock = DockStyle.Fill;
			BackColor = Color.White;
			host.Controls.Add(this);
		}

		public C3dGeometry C3dGeometry { get; set; }

		public void DrawModel(viewMode mode, bool redraw)
		{
			m_mode = mode;
			if (redraw)
				Invalidate();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			List<double[]> segments = C3dGeometry?.m_model?.m_segments;
			if (segments == null || segments.Count == 0)
				return;
			double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
			foreach (double[] s in segments)
			{
				minX = Math.Min(minX, Math.Min(s[0], s[3]));
				maxX = Math.Max(maxX, Math.Max(s[0], s[3]));
				minY = Math.Min(minY, Math.Min(s[1], s[4]));
				maxY = Math.Max(maxY, Math.Max(s[1], s[4]));
			}
			double scale = Math.Min((Width - 20) / Math.Max(maxX - minX, 1e-6), (Height - 20) / Math.Max(maxY - minY, 1e-6));
			foreach (double[] s in segments)
				e.Graphics.DrawLine(Pens.Black, (float)(10 + (s[0] - minX) * scale), (float)(Height - 10 - (s[1] - minY) * scale),
					(float)(10 + (s[3] - minX) * scale), (float)(Height - 10 - (s[4] - minY) * scale));
		}
	}
}
