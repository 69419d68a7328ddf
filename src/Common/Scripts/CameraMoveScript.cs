/*
 * Moves the object it sits on with keyboard input every frame and, while the right mouse button is
 * held, turns it with mouse motion, using speed and sensitivity from the shared constants.
 */
using DefaultNamespace;
using UnityEngine;

namespace Common.Scripts
{
    public class CameraMoveScript : MonoBehaviour
    {
        private Camera cam;
        private float speed = Constants.CAMERA_SPEED;
        private float sensitivity = Constants.CAMERA_SENSITIVITY;

        private void Awake()
        {
            cam = GetComponent<Camera>();
        }
        
        private void Update()
        {
            // Keys add up, so W and D together give a diagonal step and W with S cancel out; each
            // step is scaled by deltaTime, giving 10 units per second at the constant speed.
            Vector3 move = Vector3.zero;

            if(Input.GetKey(KeyCode.W)){
                move += Vector3.forward * speed * Time.deltaTime;
            }
            if(Input.GetKey(KeyCode.S)){
                move -= Vector3.forward * speed * Time.deltaTime;
            }
            if(Input.GetKey(KeyCode.D)){
                move += Vector3.right * speed * Time.deltaTime;
            }
            if(Input.GetKey(KeyCode.A)){
                move -= Vector3.right * speed * Time.deltaTime;
            }
            if(Input.GetKey(KeyCode.E)){
                move += Vector3.up * speed * Time.deltaTime;
            }
            if(Input.GetKey(KeyCode.Q)){
                move -= Vector3.up * speed * Time.deltaTime;
            }

            // Translate works in local space by default, so W moves along the direction the object
            // currently faces.
            transform.Translate(move);

            if(Input.GetMouseButton(1)){
                // Mouse Y drives the X Euler angle (pitch) and Mouse X the Y angle (yaw), each
                // multiplied by sensitivity.
                transform.eulerAngles += sensitivity * new Vector3(Input.GetAxis("Mouse Y"), Input.GetAxis("Mouse X"), 0);
            }
        }
    }
}
