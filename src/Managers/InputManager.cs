using UnityEngine;
using UnityEngine.InputSystem;

namespace Managers
{
	public class InputManager : MonoBehaviour
	{
		private static InputManager _instance;
		
		public static InputManager Instance => _instance;
	
		[Header("Character Input Values")]
		public Vector2 move;
		public Vector2 look;
		public bool jump;
		public bool sprint;
		public bool scan;
		public bool radialSkin;
		public bool radialAnimation;
	
		[Header("Movement Settings")]
		public bool analogMovement;
	
		[Header("Mouse Cursor Settings")]
		public bool cursorLocked = true;
		public bool cursorInputForLook = true;
       
		private PlayerInput _playerInput;

		public event System.Action OnCopyAnimationPressed;
		public event System.Action OnScanPressed;
		public event System.Action OnRadialSkinPressed;
		public event System.Action OnRadialAnimationPressed;
		
		private void Awake()
		{
			_instance = this;
			_playerInput = GetComponent<PlayerInput>();
		}

		public string CurrentControlScheme => _playerInput != null ? _playerInput.currentControlScheme : string.Empty;

		public bool IsCurrentDeviceMouse => CurrentControlScheme == "KeyboardMouse";

#if ENABLE_INPUT_SYSTEM
		public void OnMove(InputValue value)
		{
			MoveInput(value.Get<Vector2>());
		}

		public void OnLook(InputValue value)
		{
			if(cursorInputForLook)
			{
				LookInput(value.Get<Vector2>());
			}
		}

		public void OnJump(InputValue value)
		{
			JumpInput(value.isPressed);
		}

		public void OnSprint(InputValue value)
		{
			SprintInput(value.isPressed);
		}

		public void OnScan(InputValue value)
		{
			ScanInput(value.isPressed);
			if (value.isPressed)
			{
				OnScanPressed?.Invoke();
			}
		}
		
		public void OnCopy(InputValue value)
		{
			if (value.isPressed)
			{
				OnCopyAnimationPressed?.Invoke();
			}
		}

		public void OnRadialSkin(InputValue value)
		{
			radialSkin = value.isPressed;
			if (value.isPressed)
			{
				OnRadialSkinPressed?.Invoke();
			}
		}
		
		public void OnRadialAnimation(InputValue value)
		{
			radialAnimation = value.isPressed;
			if (value.isPressed)
			{
				OnRadialAnimationPressed?.Invoke();
			}
		}
#endif


		public void MoveInput(Vector2 newMoveDirection)
		{
			move = newMoveDirection;
		} 

		public void LookInput(Vector2 newLookDirection)
		{
			look = newLookDirection;
		}

		public void JumpInput(bool newJumpState)
		{
			jump = newJumpState;
		}

		public void SprintInput(bool newSprintState)
		{
			sprint = newSprintState;
		}

		public void ScanInput(bool newScanState)
		{
			scan = newScanState;
		}

		private void OnApplicationFocus(bool hasFocus)
		{
			SetCursorDisabled(cursorLocked);
		}
		
		public void SetCursorDisabled(bool disabled)
		{
			Cursor.lockState = disabled ? CursorLockMode.Locked : CursorLockMode.None;
		}

	}
	
}
