/*
 * Drives the attached transform from a SpaceNavigator 3D mouse and does nothing in a frame with no
 * device. Translation beyond a dead zone moves the transform and keeps it above floorHeight. When
 * RotationLock is off, rotation either turns it freely or, under HorizonLock, yaws it around world
 * up and pitches it within ±89 degrees. The same file holds SmoothFollow2, which eases its
 * transform toward a point above and behind or ahead of a required target and turns it to face
 * that target.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.EventSystems;

using SpaceNavigatorDriver;

public class FlyAround : MonoBehaviour {
	public bool HorizonLock = true;
	public bool RotationLock = true;

	public bool CameraSpace;

	public float moveSpeed = 1f;
	public float rotationSpeed = 1f;
	public float floorHeight = -0.4755597f;

	public float moveDeadZone = 0.01f;
	public float rotateDeadZone = 0.01f;

	public Transform camTransform;

	public void Update() {
		var device = SpaceNavigatorHID.current;
		if (device == null) {
			return;
		}

		//Position

		var inputVector = device.Translation.ReadValue();
		// Squared lengths are compared so no square root is needed; with a dead zone of 0.01, only
		// inputs longer than 0.01 move the object.
		if (inputVector.sqrMagnitude > moveDeadZone*moveDeadZone) {
			inputVector *= Time.deltaTime;

			// LookAt turns the object to face the camera and leaves it turned. Since its forward
			// then points at the camera, negating x and z makes device pushes move it as seen from
			// the camera.
			if (CameraSpace) {
				transform.LookAt(camTransform);
				inputVector.Scale(new Vector3(-1, 1, -1));
			}

			transform.Translate(inputVector*moveSpeed, Space.Self);
			
			var pos = transform.position;
			if (pos.y < floorHeight)
				pos.y = floorHeight;
			transform.position = pos;
		}

		//Rotation

		if (!RotationLock) {
			inputVector = SpaceNavigatorHID.current.Rotation.ReadValue();
			if (inputVector.sqrMagnitude >= rotateDeadZone * rotateDeadZone) {
				inputVector *= Time.deltaTime;

				if (HorizonLock) {//Follows WASD style 'walking' mechanics.
					float xAngChg = inputVector.x * rotationSpeed;
					// Same pitch measurement and ±89 degree clamp as CameraController, with device
					// x as pitch and device y as yaw.
					float x = Mathf.Asin(-transform.forward.y) * (360 / (2 * (float)Math.PI));
					float nextX = x + xAngChg;
					if (nextX > 89f)
						xAngChg -= (nextX - 89f);
					if (nextX < -89f)
						xAngChg -= (nextX + 89f);
					transform.Rotate(Vector3.up, inputVector.y * rotationSpeed, Space.World);
					transform.Rotate(Vector3.right, xAngChg, Space.Self);
				}
				else
					transform.Rotate(inputVector*rotationSpeed, Space.Self);
			}
		}
	}
}

public class SmoothFollow2 : MonoBehaviour
{
    public Transform target;
    public float distance = 3.0f;
    public float height = 3.0f;
	public float damping = 5.0f;
    public bool smoothRotation = true;
    public bool followBehind = true;
    public float rotationDamping = 10.0f;
    public void Update()
    {
        Vector3 wantedPosition;
        if (followBehind)
            wantedPosition = target.TransformPoint(0, height, -distance);
        else
            wantedPosition = target.TransformPoint(0, height, distance);

        // Lerp by deltaTime times damping covers a share of the remaining gap each frame: at
        // damping 5 and 60 fps that is about 8 percent, so the approach slows as it nears; once
        // the product reaches 1 it snaps.
        transform.position = Vector3.Lerp (transform.position, wantedPosition, Time.deltaTime * damping);


        if (smoothRotation) {
            Quaternion wantedRotation = Quaternion.LookRotation(target.position - transform.position, target.up);
			transform.rotation = Quaternion.Slerp (transform.rotation, wantedRotation, Time.deltaTime * rotationDamping);
		}
		else transform.LookAt (target, target.up);
	}
}
