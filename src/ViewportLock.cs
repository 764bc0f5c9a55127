using UnityEngine;

/// <summary>
/// Simple way to store a viewport state
/// - includes:
///   - position in real coordinates
///   - ortho size (camera size)
///   - lock number
/// </summary>
public class ViewportLock 
{
	public Vector2 Position;
	public float OrthoSize;

	public int Number;

	public ViewportLock(ViewportController view, int number)
	{
		Position = view.Position;
		OrthoSize = view.OrthoSize;
		Number = number;
	}

	/// <summary>
	/// Returns the upper left and bottom right of the stored view
	/// as percentages (0 to 100) of the current screen size,
	/// with y measured from the top of the screen.
	/// </summary>
	/// <returns>The screen ul br percent.</returns>
	public Vector2[] GetScreenUlBrPercent(ViewportController view)
	{
		float wh = OrthoSize;
		Vector2 size = new Vector2(wh * view.Aspect, wh);

		Vector2[] ulbr = new Vector2[2];

		ulbr[0] = view.Camera.WorldToScreenPoint(Position - size);//UL
		ulbr[1] = view.Camera.WorldToScreenPoint(Position + size);//BR

		// Dividing by a hundredth of the screen size turns pixels into percentages.
		Vector2 s = 0.01f * new Vector2(Screen.width, Screen.height);

		ulbr[0] = ulbr[0] / s;
		ulbr[1] = ulbr[1] / s;

		ulbr[0].y = 100 - ulbr[0].y;
		ulbr[1].y = 100 - ulbr[1].y;
		return new Vector2[]{
			Vector2.Min(ulbr[0], ulbr[1]),
			Vector2.Max(ulbr[0], ulbr[1]) };
	}

	public Vector2[] GetUlBr(ViewportController view)
	{
		float wh = OrthoSize;
		Vector2 size = new Vector2(wh * view.Aspect, wh);

		return new Vector2[]{
			Position - size,//UL
			Position + size//BR
		};
	}

	public void Apply(ViewportController view)
	{
		GetScreenUlBrPercent(view);
		// Restores through ScrollToImmediately, so the size is floored at 1 and the fog and
		// terrain refresh.
		view.ScrollToImmediately(Position, OrthoSize);
	}
}
