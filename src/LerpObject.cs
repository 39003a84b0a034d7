/*
 * Animates the transform's position, and optionally its rotation, scale and the main camera's
 * field of view, from current values to targets. Each Move overload records start values, resets
 * progress to 0 and chooses which channels run. Update advances progress by deltaTime times speed,
 * stops at 1 and can then deactivate the object. A new Move call replaces any animation in
 * progress.
 */
using UnityEngine;

public class LerpObject : MonoBehaviour {
	bool _disable, _moving, _rotate, _scale, _fov;
	float _factor;
	Vector3 _from, _to;
	Quaternion _fromrot, _torot;
	Vector3 _fromScale, _toScale;
	float _fromFOV, _toFOV;
	float _speed;
	Camera cam;
	AnimationCurve _curve;
	
	public void Move(Vector3 to, bool disable) {
		_from = transform.position;
		_to = to;
		_factor = 0f;
		_moving = true;
		_rotate = false;
		_disable = disable;
		_scale = false;
		_fov = false;
		_speed = 1f;
		_curve = AnimationCurve.Linear(0, 0, 1, 1);
	}
	
	public void Move(Vector3 to, Quaternion rot, bool disable, AnimationCurve c) {
		_from = transform.position;
		_to = to;
		_fromrot = transform.rotation;
		_torot = rot;
		_factor = 0f;
		_moving = true;
		_rotate = true;
		_scale = false;
		_fov = false;
		_speed = 1f;
		_disable = disable;
		_curve = c;
	}
	public void Move(Vector3 to, Vector3 scale, bool disable) {
		_from = transform.position;
		_to = to;
		_fromScale = transform.localScale;
		_toScale = scale;
		_factor = 0f;
		_moving = true;
		_scale = true;
		_rotate = false;
		_fov = false;
		_speed = 1f;
		_disable = disable;
		_curve = AnimationCurve.Linear(0, 0, 1, 1);
	}
	public void Move(Vector3 to, Quaternion rot, float fov) {
		_from = transform.position;
		_to = to;
		_fromrot = transform.rotation;
		_torot = rot;
		_factor = 0f;
		_moving = true;
		_rotate = true;
		_scale = false;
		_fov = true;
		_disable = false;
		// The field of view is read from and written to Camera.main.
		_fromFOV = Camera.main.fieldOfView;
		_toFOV = fov;
		_speed = 1f;
		cam = GetComponent<Camera>();
		_curve = AnimationCurve.Linear(0, 0, 1, 1);
	}

	/// <summary>
	/// The position target equals the current position, so only the field of view changes, at
	/// double speed.
	/// </summary>
	public void Move(float fov) {
		_factor = 0f;
		_from   = transform.position;
		_to     = transform.position;
		_fromFOV = Camera.main.fieldOfView;
		_toFOV = fov;
		_fov    = true;
		_disable = false;
		_moving = true;
		_rotate = false;
		_speed  = 2f;
		_scale = false;
		_curve = AnimationCurve.Linear(0, 0, 1, 1);
	}

	void Update() {
		if (!_moving) return;
		
		// At speed 1 a move takes about one second, and at speed 2 about half a second; the last
		// frame can overshoot 1, and the Lerp calls clamp it.
		_factor += Time.deltaTime*_speed;
		// Only position follows the curve; rotation, scale and field of view use raw progress, so
		// with a non-linear curve they move at a different pace.
		transform.position = Vector3.Lerp (_from, _to, _curve.Evaluate(_factor));
		
		if (_rotate) {
			transform.rotation = Quaternion.Lerp (_fromrot, _torot, _factor);
		}
		if (_scale) {
			transform.localScale = Vector3.Lerp (_fromScale, _toScale, _factor);
		}
		if (_fov) {
			Camera.main.fieldOfView = Mathf.Lerp (_fromFOV, _toFOV, _factor);
		}
		
		if (_factor >= 1f) {
			_moving = false;
			if (_disable)
				gameObject.SetActive(false);
		}
	}
}
