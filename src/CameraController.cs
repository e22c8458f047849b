/*
 * Moves and turns the GameObject it is attached to from keyboard, gamepad and mouse input each
 * frame. Held keys ramp up per-axis speeds kept in two vectors. One vector is applied in local
 * space for strafing and forward motion, and the other in world space for vertical motion. An axis
 * whose keys are released drops to zero speed at once. Gamepad and mouse yaw the object around
 * world up straight away, while both feed one pitch amount that is clamped and applied last, after
 * the height has been held at floorHeight.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class CameraController : MonoBehaviour
{
	public float keyboardMoveSpeed = 1f;
	public float keyboardMoveAcceleration = 0.01f;
	public float controllerMoveSpeed = 1f;
	public float controllerLookSpeed = 1f;
	public float mouseLookSpeed = 1f;

	public float floorHeight = -0.4755597f;


	/// <summary>
	/// Local-space speed for the x (strafe) and z (forward) axes; y is never set here, because
	/// vertical motion lives in currentWorldCameraSpeed so it stays along world up whatever the
	/// pitch.
	/// </summary>
	Vector3 currentCameraSpeed = Vector3.zero;
	Vector3 currentWorldCameraSpeed = Vector3.zero;

	bool initialized = false;

	void Update()
	{
		UpdateInput();
	}

    /// <summary>
    /// Last keyboard direction handled: 1 left, 2 right, 3 up (Q/PageUp), 4 down (E/PageDown), 5
    /// forward, 6 back, and 0 when no key is held. Pressing the opposite of the last direction
    /// first zeroes that axis, so reversing starts from rest instead of slowing through zero.
    /// </summary>
    int prevDir = 0;
    public float currentVerticalRotation;

	void UpdateInput()
	{
		// Input uses Time.deltaTime which refers to speed per second, otherwise speed would be dependent on framerate (faster fps, faster camera)
		// We multiply by deltaTime to scale movement by how much time has passed since the last Update (after all, Update is on a per-frame basis)

		var keyboard = Keyboard.current;
		float yRotation = 0f;
		if (keyboard != null)
		{

			bool left = keyboard.leftArrowKey.isPressed || keyboard.aKey.isPressed;
			bool right = keyboard.rightArrowKey.isPressed || keyboard.dKey.isPressed;
			bool up = keyboard.upArrowKey.isPressed || keyboard.wKey.isPressed;
			bool down = keyboard.downArrowKey.isPressed || keyboard.sKey.isPressed;
			bool rup = keyboard.pageUpKey.isPressed || keyboard.qKey.isPressed;
			bool rdown = keyboard.pageDownKey.isPressed || keyboard.eKey.isPressed;



			bool moving = false;
			bool[] axesActive = new bool[] { false, false, false };

			// Speed gained per frame while a key is held; summed over a second it equals
			// keyboardMoveAcceleration, so with the defaults of 0.01 and a limit of 1 an axis
			// needs about 100 seconds of holding to reach full speed.
			var accel = keyboardMoveAcceleration * Time.deltaTime;

			if (left)
			{
                if (prevDir == 2)
                    currentCameraSpeed.x = 0;

				// The limit is checked before the step is added, so speed can pass it by up to one
				// step: with a limit of 1 and a step of 0.3, a speed of 0.9 becomes 1.2.
				if (currentCameraSpeed.x > -keyboardMoveSpeed) {
					currentCameraSpeed.x -= accel;
				}	
				axesActive[0] = true;
				moving = true;
                prevDir = 1;
			}
			if (right)
			{
                if (prevDir == 1)
                    currentCameraSpeed.x = 0;

				if (currentCameraSpeed.x < keyboardMoveSpeed) {
					currentCameraSpeed.x += accel;
				}	
				axesActive[0] = true;
				moving = true;
                prevDir = 2;
			}
			if (rup)
			{
                if (prevDir == 4)
                    currentWorldCameraSpeed.y = 0;

				if (currentWorldCameraSpeed.y < keyboardMoveSpeed) {
					currentWorldCameraSpeed.y += accel;
				}	
				axesActive[1] = true;
				moving = true;
                prevDir = 3;
			}
			if (rdown)
			{
                if (prevDir == 3)
                    currentWorldCameraSpeed.y = 0;

				if (currentWorldCameraSpeed.y > -keyboardMoveSpeed) {
					currentWorldCameraSpeed.y -= accel;
				}	
				axesActive[1] = true;
				moving = true;
                prevDir = 4;
            }
			if (up)
			{
                if (prevDir == 6)
                    currentCameraSpeed.z = 0;

				if (currentCameraSpeed.z < keyboardMoveSpeed) {
					currentCameraSpeed.z += accel;
				}	
				axesActive[2] = true;
				moving = true;
                prevDir = 5;
			}
			if (down)
			{
                if (prevDir == 5)
                    currentCameraSpeed.z = 0;

				if (currentCameraSpeed.z > -keyboardMoveSpeed) {
					currentCameraSpeed.z -= accel;
				}	
				axesActive[2] = true;
				moving = true;
                prevDir = 6;
			}
			if (moving)
			{
				transform.Translate(currentCameraSpeed * Time.deltaTime, Space.Self);
				transform.Translate(currentWorldCameraSpeed * Time.deltaTime, Space.World);
			}
            else
            {
                prevDir = 0;
            }

			// Axes with no key held this frame lose their speed at once, so the camera stops
			// without coasting and the next press ramps up from zero.
			if (axesActive[0] == false)
				currentCameraSpeed.x = 0f;

			if (axesActive[1] == false)
				currentWorldCameraSpeed.y = 0f;

			if (axesActive[2] == false)
				currentCameraSpeed.z = 0f;


		}

		var gamepad = Gamepad.current;
		if (gamepad != null) //Gamepad I/O
		{
			Vector2 move = controllerMoveSpeed * Time.deltaTime * gamepad.leftStick.ReadValue();
			Vector2 look = controllerLookSpeed * Time.deltaTime * gamepad.rightStick.ReadValue();
			float rup = gamepad.leftTrigger.ReadValue();
			float rdown = gamepad.rightTrigger.ReadValue();

			// Stick x and y move along local x and z; the triggers' difference moves along world
			// y, with the left trigger raising and the right trigger lowering.
			if (move.x != 0 || move.y != 0 || rup != 0 || rdown != 0) {
				Vector3 moveVector = new Vector3(move.x, 0, move.y);
				transform.Translate(moveVector, Space.Self);

				moveVector = controllerMoveSpeed * Time.deltaTime * new Vector3(0, rup - rdown, 0);
				transform.Translate(moveVector, Space.World);
			}
			if (look.x != 0 || look.y != 0) { 
				transform.Rotate(Vector3.up, look.x, Space.World);
				// Pitch is only stored here and applied at the end, so the clamp below sees the
				// input from every device.
				yRotation = -look.y;
			}
		}

		var mouse = Mouse.current;
		if (mouse != null) //Mouse I/O
		{
            // The pixel delta is already per frame, so it is not scaled by deltaTime.
            Vector2 look = mouseLookSpeed * mouse.delta.ReadValue();
			// The first frame that has a mouse is skipped, so its first delta is never turned into
			// a rotation. A nonzero mouse y replaces any gamepad pitch from this frame rather than
			// adding to it.
			if (initialized) {
				transform.Rotate(Vector3.up, look.x, Space.World);
				if (look.y != 0)
					yRotation = -look.y;
			}
            else
			    initialized = true;
		}


		//Locks the camera from going ground-ways.
		Vector3 pos = transform.position;
		// This height clamp covers every input path above, including the gamepad translation.
		if (pos.y < floorHeight)
			pos.y = floorHeight;
		transform.position = pos;

		//From the SpaceNavigator FlyAround script
		currentVerticalRotation = Mathf.Asin (-transform.forward.y) * (360 / (2 * (float)System.Math.PI));
		// Positive values mean looking down, since the sign of forward.y is flipped. Pitch is kept
		// within ±89 degrees because Asin only returns values within ±90, so an angle past
		// vertical could not be measured. Example: at 85 degrees with yRotation 10, nextX is 95,
		// yRotation becomes 4 and the camera stops at 89.
		float nextX = currentVerticalRotation + yRotation;
		if (nextX > 89f)
			yRotation -= (nextX - 89f);
		if (nextX < -89f)
			yRotation -= (nextX + 89f);
		transform.Rotate(Vector3.right, yRotation, Space.Self);
	}

}
