/*
 * Spins the attached Image around its z axis at a steady, frame-rate-independent rate.
 */
using UnityEngine;
using UnityEngine.UI;

public class RotateImage : MonoBehaviour {

  private Image image;
  /// <summary>
  /// Degrees per second, so -180 turns half a circle each second.
  /// </summary>
  private float speed = -180.0f;

  private void Start(){
    image = GetComponent<Image>();
  }

  private void Update(){
    image.transform.Rotate(0, 0, speed * Time.deltaTime);
  }
}
