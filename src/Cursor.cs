using UnityEngine;
using UnityEngine.UI;

public sealed class Cursor : Image
{
    private const float k_translateValue = 250.0f;

    /// <summary>
    /// Axis values between -1 and 1 move the cursor that many units each frame, so distance covered
    /// depends on frame rate.
    /// </summary>
    private void Update()
    {
        var x = 0f;
        var y = 0f;

        x = Input.GetAxis("Horizontal");
        y = Input.GetAxis("Vertical");

        this.transform.Translate(x, y, 0);
    }
}
