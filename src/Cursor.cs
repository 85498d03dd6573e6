using UnityEngine;
using UnityEngine.UI;

public sealed class Cursor : Image
{
    private const float k_translateValue = 250.0f;

    /// <summary>
    /// Axis values between -1 and 1 scale the cursor speed per second, so distance covered
    /// does not depend on frame rate.
    /// </summary>
    private void Update()
    {
        var x = 0f;
        var y = 0f;

        x = Input.GetAxis("Horizontal");
        y = Input.GetAxis("Vertical");

        this.transform.Translate(x * k_translateValue * Time.deltaTime, y * k_translateValue * Time.deltaTime, 0);
    }
}
