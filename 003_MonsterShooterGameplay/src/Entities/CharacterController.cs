#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using EngineCore.Common.Cameras;
using JigLibX.Collision;
using JigLibX.Geometry;
using JigLibX.Math;
using EngineCore.Skinning;
using MonsterShooter.Gameplay.Entities.Weapons;
using EngineCore.Scene.Nodes;
using EngineCore.Rendering.Debug;
using JigLibX.Physics;
using EngineCore.Common;
using MonsterShooter.Gameplay.Scene.Nodes;
using EngineCore.Scene.Controllers;
#endregion
namespace MonsterShooter.Gameplay.Entities
{
	/// <summary>
	/// Drives the player entity each frame: movement from keys or points, legs and torso turned
	/// apart, run/stand/turn animation weights, weapon switching, firing, reloading and grenades.
	/// Stored directions (movement, torso, legs) point away from where the character goes or looks;
	/// they are negated when used.
	/// </summary>
	public class CharacterController
	{
		private CharacterControllerSettings m_settings;

		// кто-то должен иметь ссылку на ноду с моделью
		private EntityNode m_playerNode;

		// нода, отображающая на экран модельку головы
		private ModelNode m_headNode;

		// текущее направление персонажа
		Vector3 m_direction;

		// целевое направление ног персонажа
		Vector3 m_legDirection;

		// текущее направление тела персонажа
		Vector3 m_torsoDirection;

		// текущее направление ног персонажа во время бега
		Vector3 m_currentLegDirection;

		// текущее положение бленда для бега
		MoveBlendPose m_currentBlendPose;

		// старое состояние бленда для бега
		MoveBlendPose m_oldBlendPose;

		// нуден ли блендинг
		bool m_needToBlend;

		// текущее значение блендинга
		float m_currentBlend;

		// количество иинвентаря персонажа
		int m_weaponCount;

		// текущее оружие персонажа
		int m_currentWeapon;

		// старые нажатые из WASD кнопки движения
		bool m_oldMoveForward;
		bool m_oldMoveBackward;
		bool m_oldStrafeLeft;
		bool m_oldStrafeRight;

		// состояние изменения оружия
		ChangeState m_changeState;

		// перезаряжает ли в данный момент персонаж
		bool m_reloading;

		// текущее значение бленда для перехода в стоячее состояние
		float m_standBlend;

		// текущее значение бленда для разворота
		float m_turnBlend;

		// время со момента последнего выстрела
		float m_fireTime;

		// время перезарядки
		float m_reloadTime;

		// грёб или нет
		private bool m_dead;

		// имя связки с гранатомётом
		public string GrenadeLinkName
		{
			get; set;
		}
		// кто-то должен иметь ссылку на ноду с моделью
		public EntityNode PlayerNode
		{
			get
			{
				return m_playerNode;
			}
			set
			{
				m_playerNode = value;
			}
		}
		// нода, отображающая на экран модельку головы
		public ModelNode HeadNode
		{
			get
			{
				return m_headNode;
			}
			set
			{
			}
		}
		// грёб или нет
		public bool IsCharacterDead
		{
			get
			{
				return m_dead;
			}
			set
			{
				m_dead = value;
			}
		}

		/// <summary>
		/// The player node must carry settings and at least one weapon link. ChangeWeapon takes the
		/// index modulo the link count, and an integer modulo zero throws.
		/// </summary>
		public CharacterController(EntityNode playerNode)
		{
			m_settings = playerNode.EntitySettings.CharacterControllerSettings;
			m_playerNode = playerNode;

			m_reloading = false;

			m_weaponCount = m_playerNode.EntitySettings.WeaponLinks.Count;
			m_currentWeapon = 0;

			m_direction = Vector3.Zero;
			m_torsoDirection = Vector3.UnitX;
			m_oldTorsoDirection = Vector3.UnitX;
			m_legDirection = Vector3.UnitX;
			m_currentLegDirection = Vector3.UnitX;
			
			m_currentBlend = 0.0f;
			m_standBlend = 0.0f;

			m_needToBlend = false;

			m_turnBlend = 0.0f;

			m_changeState = ChangeState.None;

			m_playerNode.Model.AnimationPlayer.AnimationBlender.OnAnimationLoop += new EventHandler(OnRunLoop);
			m_playerNode.Model.AnimationPlayer.AnimationBlender.ClearAllAnimations();
			// The order of these calls fixes the BlendData indices used elsewhere: 0 forward, 1
			// strafe right, 2 backward, 3 strafe left, 4 stand, 5 turn, 6 torso. Fire, reload and
			// weapon-change clips are appended after them. Reordering these calls breaks every
			// indexed weight.
			m_playerNode.Model.AnimationPlayer.StartBlendedAnimation(m_settings.RunForwardAnim, 1.0f, m_settings.RunAnimSpeed, LoopType.LoopCyclic, PlaybackType.Normal, BlendType.Weighted);
			m_playerNode.Model.AnimationPlayer.StartBlendedAnimation(m_settings.StrafeRightAnim, 1.0f, m_settings.RunAnimSpeed, LoopType.LoopCyclic, PlaybackType.Normal, BlendType.Weighted);
			m_playerNode.Model.AnimationPlayer.StartBlendedAnimation(m_settings.RunBackwardAnim, 1.0f, m_settings.RunAnimSpeed, LoopType.LoopCyclic, PlaybackType.Normal, BlendType.Weighted);
			m_playerNode.Model.AnimationPlayer.StartBlendedAnimation(m_settings.StrafeLeftAnim, 1.0f, m_settings.RunAnimSpeed, LoopType.LoopCyclic, PlaybackType.Normal, BlendType.Weighted);
			m_playerNode.Model.AnimationPlayer.StartBlendedAnimation(m_settings.StandAnim, 1.0f, m_settings.StandAnimSpeed, LoopType.LoopCyclic, PlaybackType.Normal, BlendType.Weighted);
			// Turn starts at zero weight; Update raises it only while standing.
			m_playerNode.Model.AnimationPlayer.StartBlendedAnimation(m_settings.TurnAnim, 0.0f, 1.0f, LoopType.LoopCyclic, PlaybackType.Normal, BlendType.Weighted);
			// Torso is paused and absolute; CalcTorsoParameters poses it by setting its TimeStamp
			// directly.
			m_playerNode.Model.AnimationPlayer.StartBlendedAnimation(m_settings.TorsoAnim, 0.0f, 1.0f, LoopType.NoLoop, PlaybackType.Pause, BlendType.Absolute);

			m_playerNode.LocalDirection = Vector3.UnitX;

			// создаём голову и добавляем ноду в граф
			m_headNode = new ModelNode();
			m_headNode.ModelID = m_settings.HeadID;
			m_headNode.MaterialName = m_settings.HeadMaterial;
			m_headNode.NeedToSerialize = false;
			m_headNode.NeedToUpdate = false;
			m_headNode.Initialize(m_playerNode.Game, m_playerNode.SceneGraph);
			m_playerNode.SceneGraph.AddNode(m_headNode);

			// задаём начальное количество патронов
			foreach (WeaponLink link in m_playerNode.WeaponLinks)
			{
				// Only ranged weapons have an ammo count; other link types are left untouched.
				RangedWeaponSettings settings = link.WeaponSettings as RangedWeaponSettings;
				if (settings != null)
				{
					settings.CurrentAmmo = settings.Ammo;
				}
			}
		}

		/// <summary>
		/// Обработка зацикливания анимации бега
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnRunLoop(object sender, EventArgs e)
		{
			// The sender is the clip name. Only the forward run loop triggers a step, so there is
			// one sound per cycle however the four run clips are weighted.
			if ((string)sender != m_settings.RunForwardAnim)
			{
				return;
			}
			// отслеживаем стоячие положения
			if (m_direction == Vector3.Zero)
			{
				return;
			}
			// воспроизводим звук бега
			EngineHelper.Create3DSound(m_playerNode.EntitySettings.WalkSoundID, m_playerNode.Position, m_playerNode.Game, m_playerNode.SceneGraph);
		}

		// прекратить перемещение
		public void StopMove()
		{
			m_direction = Vector3.Zero;
		}

		/// <summary>
		/// Начать перемещение в указанную точку
		/// </summary>
		/// <param name="point"></param>
		public void StartMove(Vector3 point)
		{
			m_direction = Vector3.Zero;
			// Stored reversed (position minus target), matching the negation in Update.
			Vector3 dv = m_playerNode.Position - point;
			dv.Y = 0.0f;
			if (dv != Vector3.Zero)
			{
				dv.Normalize();
				m_direction = dv;
			}
			// The pose shown now becomes the start of a new transition towards the new direction.
			m_oldBlendPose = m_currentBlendPose;
			m_needToBlend = true;
		}

		/// <summary>
		/// Начать перемещение в указанном направлении
		/// </summary>
		/// <param name="direction"></param>
		public void SetDirection(Vector3 direction)
		{
			m_direction = Vector3.Zero;
			if (direction != Vector3.Zero)
			{
				m_direction = direction;
			}
			m_oldBlendPose = m_currentBlendPose;
			m_needToBlend = true;
		}

		/// <summary>
		/// Начать перемещение в зависимости от нажатых кнопок
		/// </summary>
		public void SetDirection(bool moveForward, bool moveBackward, bool strafeLeft, bool strafeRight, float delta, IGameCamera camera)
		{
			// правильная ориентация при движении
			Vector3 vForward = camera.Position - PlayerNode.Position;
			vForward.Y = 0.0f;
			vForward.Normalize();

			// The forward vector rotated 90 degrees in the XZ plane. For example, (1,0,0) becomes
			// (0,0,1).
			Vector3 vStrafe = new Vector3(-vForward.Z, 0, vForward.X);

			m_direction = Vector3.Zero;
			if (moveForward)
			{
				m_direction += vForward;
			}
			if (moveBackward)
			{
				m_direction -= vForward;
			}
			if (strafeLeft)
			{
				m_direction -= vStrafe;
			}
			if (strafeRight)
			{
				m_direction += vStrafe;
			}
			// Normalising keeps diagonal movement at the same speed as straight movement. Opposite
			// keys cancel to zero and are left unnormalised, because a zero vector cannot be
			// normalised.
			if (m_direction != Vector3.Zero)
			{
				m_direction.Normalize();
			}
			// A transition restarts only when the set of held keys changes, not every frame.
			bool needToBeBlended =
				m_oldMoveForward != moveForward
				|| m_oldMoveBackward != moveBackward
				|| m_oldStrafeLeft != strafeLeft
				|| m_oldStrafeRight != strafeRight;

			if (needToBeBlended)
			{
				// If a transition is already running, its start pose is kept so that a new key
				// press does not make the pose jump.
				if (!m_needToBlend)
				{
					m_oldBlendPose = m_currentBlendPose;
				}
				m_needToBlend = true;

				m_oldStrafeRight = strafeRight;
				m_oldStrafeLeft = strafeLeft;
				m_oldMoveForward = moveForward;
				m_oldMoveBackward = moveBackward;
			}
		}

		public void LaunchGrenade()
		{
			WeaponLink grenadeLink = m_playerNode.FindLink(GrenadeLinkName);
			if (grenadeLink == null)
			{
				return;
			}
			ExplosiveWeaponSettings grenadeSettings = grenadeLink.WeaponSettings as ExplosiveWeaponSettings;
			if (grenadeSettings == null)
			{
				return;
			}
			WeaponLink link = m_playerNode.GetLink(m_currentWeapon);
			if (link == null)
			{
				return;
			}
			RangedWeaponSettings settings = link.WeaponSettings as RangedWeaponSettings;
			if (settings == null)
			{
				return;
			}

			GrenadeNode node = new GrenadeNode();
			node.Army = m_playerNode.EntitySettings.Army;
			node.Settings = grenadeSettings;
			// The grenade spawns at the current ranged weapon's fire socket, which is why a
			// non-ranged current weapon aborts the throw.
			node.Position = link.Node.Model.GetSocketWorldTransform(link.Node.GlobalMatrix, settings.FireSocket).Translation;
			Vector3 dir;
			m_playerNode.GetDirection(out dir);
			node.Orient(dir);
			node.Initialize(m_playerNode.Game, m_playerNode.SceneGraph);

			m_playerNode.SceneGraph.AddNode(node);

			// Speed is sqrt(g * L^2 / |y|). For example, with g = 10, a throw length of 20 and a
			// socket height of 2, sqrt(10 * 400 / 2) is about 44.7.
			float launchForce = (float)Math.Sqrt(
				PhysicsSystem.CurrentPhysicsSystem.GravityMagnitude 
				* grenadeSettings.ThrowLength * grenadeSettings.ThrowLength
				/ Math.Abs(node.Position.Y));

			(node.Controller as RigidBodyController).RigidBody.Velocity = dir * launchForce;
		}

		public void UpdateCurrentWeapon()
		{
			RangedWeaponSettings settings = m_playerNode.GetLink(m_currentWeapon).WeaponSettings as RangedWeaponSettings;
			if (settings != null)
			{
				settings.CurrentAmmo = settings.Ammo;
				m_reloadTime = settings.ReloadTime;
				// MaxValue lets the fresh weapon fire on the first attempt, since Fire requires
				// the elapsed time to exceed the interval.
				m_fireTime = float.MaxValue;
			}
			
			// Exactly one weapon stays visible: all are hidden, then the current one is shown.
			m_playerNode.HideAllWeapons();
			m_playerNode.SetWeaponVisibility(m_playerNode.GetLink(m_currentWeapon).LinkSettings.Name, true);
		}

		/// <summary>
		/// Сменить оружие
		/// </summary>
		/// <param name="forward"></param>
		public void ChangeWeapon(bool forward)
		{
			// если уже возвращаемся к исходному состоянию, то ничего делать не нужно
			if (m_changeState == ChangeState.ReturnBack)
			{
				return;
			}
			// если перезаряжаемся, то ничего не делать
			if (m_reloading)
			{
				return;
			}
			// сбрасываем состояние появления оружия, если прервали процедуру появления
			if (m_changeState == ChangeState.InChange)
			{
				m_playerNode.Model.AnimationPlayer.AnimationBlender.StopAnimation(m_settings.StartChangeWeaponAnim);
				m_playerNode.Model.AnimationPlayer.AnimationBlender.StopAnimation(m_settings.EndChangeWeaponAnim);
			}
			// выбираем оружие
			if (forward)
			{
				m_currentWeapon++;
				// Wraps forward; with 3 weapons the index goes 2 to 0.
				m_currentWeapon %= m_weaponCount;
			}
			else
			{
				m_currentWeapon--;
				// Wraps backward; the index goes 0 to m_weaponCount - 1.
				m_currentWeapon = m_currentWeapon < 0 ? m_weaponCount - 1 : m_currentWeapon;
			}
			m_playerNode.Model.AnimationPlayer.StartBlendedAnimation(m_settings.StartChangeWeaponAnim, 1.0f, m_settings.StartChangeWeaponAnimSpeed, LoopType.NoLoop, PlaybackType.Normal, BlendType.Absolute);
			m_changeState = ChangeState.InChange;
		}

		/// <summary>
		/// Обработка смены оружия - уменьшение и увеличение веса в бленде анимаций, скрытие предыдущего оружия
		/// </summary>
		public void ProcessWeaponChange(float delta)
		{
			if (m_changeState == ChangeState.None)
			{
				return;
			}
			if (m_changeState == ChangeState.InChange
				&& m_playerNode.Model.AnimationPlayer.AnimationBlender.IsAnimEnded(m_settings.StartChangeWeaponAnim))
			{
				// убираем все оружия
				m_playerNode.HideAllWeapons();
				// отображаем правильное
				m_playerNode.SetWeaponVisibility(m_playerNode.GetLink(m_currentWeapon).LinkSettings.Name, true);
				// устанавливаем положение итоговой рукии
				m_playerNode.Model.AnimationPlayer.StartBlendedAnimation(m_settings.EndChangeWeaponAnim, 1.0f, m_settings.EndChangeWeaponAnimSpeed, LoopType.NoLoop, PlaybackType.Normal, BlendType.Absolute);

				// запускаем анимацию назад
				m_playerNode.Model.AnimationPlayer.StartBlendedAnimation(m_settings.StartChangeWeaponAnim, 1.0f, m_settings.StartChangeWeaponAnimSpeed, LoopType.NoLoop, PlaybackType.Pause, BlendType.Absolute);
				// The clip just started is the last entry. Its TimeStamp is set to its full
				// duration and it is paused, so the start pose is held at its final frame while
				// the end animation plays over it.
				int index = m_playerNode.Model.AnimationPlayer.AnimationBlender.BlendData.Count;
				float time = m_playerNode.Model.AnimationPlayer.GetAnimDuration(m_settings.StartChangeWeaponAnim);
				m_playerNode.Model.AnimationPlayer.AnimationBlender.BlendData[index - 1].TimeStamp = time;

				// переходим к окончательному состоянию
				m_changeState = ChangeState.ReturnBack;
				RangedWeaponSettings weaponSettings = m_playerNode.WeaponLinks[m_currentWeapon].WeaponSettings as RangedWeaponSettings;
				if (weaponSettings != null)
				{
					// задаём такую задержку до выстрела, как будто мы стреляли во время этой смены оружия
					m_fireTime = 1.0f / weaponSettings.ShootsPerSecond;
				}
			}
			// сбрасываем состояние смены
			if (m_changeState == ChangeState.ReturnBack
				&& m_playerNode.Model.AnimationPlayer.AnimationBlender.IsAnimEnded(m_settings.EndChangeWeaponAnim))
			{
				// The held start pose is removed only when the end animation finishes, so the arm
				// never snaps back.
				m_playerNode.Model.AnimationPlayer.AnimationBlender.StopAnimation(m_settings.StartChangeWeaponAnim);
				m_changeState = ChangeState.None;
			}
		}

		/// <summary>
		/// Расчитать положения ног и корпуса.
		/// Ноги независимо от корпуса поворачиваются в сторону движения 
		/// если корпус слишком отстаёт от ног, то развернуть ноги в сторону
		/// корпуса 
		/// </summary>
		private void CalcTorsoParameters()
		{
			// косинус 45 градусов
			float cos45 = (float)Math.Cos(MathHelper.PiOver4);

			// позиция корпуса и целевой позиции ног на одной высоте
			m_torsoDirection.Y = 0.0f;
			m_torsoDirection.Normalize();

			m_legDirection.Y = 0.0f;
			m_legDirection.Normalize();

			m_oldTorsoDirection.Normalize();

			// угол между новым и старым направленим корпуса
			float dotTorso = Vector3.Dot(m_oldTorsoDirection, m_torsoDirection);
			// Clamped because rounding can push a dot product of unit vectors slightly past ±1,
			// and Acos returns NaN outside that range.
			dotTorso = dotTorso < -1.0f ? -1.0f : dotTorso > 1.0f ? 1.0f : dotTorso;

			// угол между корпусом и текущим положением ног
			float dotLeg = Vector3.Dot(m_torsoDirection, m_currentLegDirection);
			dotLeg = dotLeg < -1.0f ? -1.0f : dotLeg > 1.0f ? 1.0f : dotLeg;

			// The legs are more than 45 degrees away from the torso.
			if (dotLeg < cos45)
			{
				if (m_direction != Vector3.Zero)
				{
					// While running, the legs follow the torso's turn this frame by the same
					// signed angle.
					float angleTorso = (float)Math.Acos(dotTorso) * EngineHelper.GetOrientation(ref m_oldTorsoDirection, ref m_torsoDirection);
					m_currentLegDirection = Vector3.Transform(m_currentLegDirection, Matrix.CreateFromAxisAngle(Vector3.UnitY, angleTorso));
				}
				else
				{
					// While standing, the legs rotate only by the excess over 45 degrees, ending
					// exactly 45 degrees behind the torso. For example, at a 60 degree gap they
					// rotate 15 degrees.
					float angleTorso = ((float)Math.Acos(dotLeg) - MathHelper.PiOver4) * EngineHelper.GetOrientation(ref m_currentLegDirection, ref m_torsoDirection);
					m_currentLegDirection = Vector3.Transform(m_currentLegDirection, Matrix.CreateFromAxisAngle(Vector3.UnitY, angleTorso));
					// A finished turn blend is reset so Update plays the turn animation again for
					// this step.
					if (m_turnBlend == 1.0f)
					{
						m_turnBlend = 0.0f;
					}
				}
				m_legDirection = m_torsoDirection;
			}
			if (m_direction != Vector3.Zero)
			{
				// While moving, the legs close 10% of the remaining gap to the torso each call.
				m_currentLegDirection = Vector3.Lerp(m_currentLegDirection, m_torsoDirection, 0.1f);
			}
			m_currentLegDirection.Y = 0.0f;
			m_currentLegDirection.Normalize();
			// The node is oriented with the leg direction rotated 90 degrees in the XZ plane, the
			// same rotation as the strafe vectors.
			m_playerNode.Orient(new Vector3(-m_currentLegDirection.Z, 0, m_currentLegDirection.X));

			if (dotLeg > cos45)
			{
				// The angle is normalised so that 90 degrees gives 1. The torso clip is split into
				// thirds: the first third is for one turning side, and the range from 2/3 onward
				// is for the other. For example, with a 3-second clip and a 45 degree gap the
				// TimeStamp is 0.5 or 2.5.
				float angle = (float)Math.Acos(dotLeg) / MathHelper.PiOver2;
				int orientation = EngineHelper.GetOrientation(ref m_torsoDirection, ref m_currentLegDirection);
				float duration = (float)m_playerNode.Model.AnimationPlayer.AnimationBlender.BlendData[6].AnimationClip.Duration.TotalSeconds / 3.0f;
				if (orientation > 0)
				{
					m_playerNode.Model.AnimationPlayer.AnimationBlender.BlendData[6].TimeStamp = angle * duration;
				}
				else
				{
					m_playerNode.Model.AnimationPlayer.AnimationBlender.BlendData[6].TimeStamp = (angle + 2) * duration;
				}
			}
		}
		// старое направление корпуса
		private Vector3 m_oldTorsoDirection;

		/// <summary>
		/// Повернуть корпус в указанном направлении
		/// </summary>
		/// <param name="direction"></param>
		public void SetTorsoDirection(Vector3 direction)
		{
			m_oldTorsoDirection = m_torsoDirection;
			m_torsoDirection = direction;
			CalcTorsoParameters();
		}

		/// <summary>
		/// Повернуть корпус в направлении курсора
		/// </summary>
		/// <param name="mouseX"></param>
		/// <param name="mouseY"></param>
		public void SetTorsoDirection(int mouseX, int mouseY)
		{
			m_oldTorsoDirection = m_torsoDirection;
			Vector3 cursorPoint = m_playerNode.SceneGraph.GetSelectionPoint(
				mouseX,
				mouseY,
				m_playerNode.GetLink(m_currentWeapon).Node.Position.Y);
			// The cursor is projected at the current weapon's height. The result is reversed like
			// the other stored directions.
			m_torsoDirection = m_playerNode.Position - cursorPoint;
			CalcTorsoParameters();
		}

		/// <summary>
		/// Стрельба из текущего оружия
		/// </summary>
		/// <param name="bulletOffset"></param>
		public void Fire(float bulletOffset)
		{
			// если идёт смена оружия - не можем стрелять
			if (m_changeState != ChangeState.None)
			{
				return;
			}

			// если идёт перезарядка - не можем стрелять
			if (m_reloading)
			{
				return;
			}

			RangedWeaponSettings settings = m_playerNode.GetLink(m_currentWeapon).WeaponSettings as RangedWeaponSettings;
			// Only ranged weapons fire.
			if (settings == null)
			{
				return;
			}

			// The comparison is strict, so MaxValue means "ready" and an elapsed time equal to the
			// interval is not enough.
			if (m_fireTime > 1.0f / settings.ShootsPerSecond)
			{
				// стреляем
				m_playerNode.Model.AnimationPlayer.StartBlendedAnimation(m_settings.FireAnim, 1.0f, m_settings.FireAnimSpeed, LoopType.NoLoop, PlaybackType.Normal, BlendType.Absolute);

				// ускоряем воспроизведениеп
				float time = m_playerNode.Model.AnimationPlayer.GetAnimDuration(m_settings.FireAnim);
				// The fire clip was just appended, so it is the last entry. It starts one frame in
				// (duration / frames; for example, 1 s / 30 = 0.033 s) so the shot pose shows at
				// once.
				int index = m_playerNode.Model.AnimationPlayer.AnimationBlender.BlendData.Count;
				int numFrames = m_playerNode.Model.AnimationPlayer.AnimationBlender.BlendData[index - 1].AnimationClip.NumFrames;
				m_playerNode.Model.AnimationPlayer.AnimationBlender.BlendData[index - 1].TimeStamp = time / numFrames;

				// создаём пулю
				m_playerNode.FireFromRangedWeapon(m_playerNode.GetLink(m_currentWeapon).LinkSettings.Name, bulletOffset);

				// уменьшаем количество патронов
				settings.CurrentAmmo--;

				// если патронов не осталось, то перезаряжаемся
				if (settings.CurrentAmmo <= 0)
				{
					m_playerNode.Model.AnimationPlayer.StartBlendedAnimation(m_settings.ReloadAnim, 1.0f, m_settings.ReloadAnimSpeed, LoopType.NoLoop, PlaybackType.Normal, BlendType.Absolute);
					EngineHelper.CreateAttachedSound(settings.ReloadSoundID, m_playerNode, m_playerNode.Game, m_playerNode.SceneGraph);
					// Reload time restarts from zero here; ProcessReload accumulates it.
					m_reloadTime = 0.0f;
					// MaxValue makes the first shot after the reload immediate.
					m_fireTime = float.MaxValue;
					m_reloading = true;
				}
				else
				{
					m_fireTime = 0.0f;
				}
			}
		}

		/// <summary>
		/// Проверка не нужно ли перезарядить оружие
		/// </summary>
		/// <param name="delta"></param>
		private void ProcessReload(float delta)
		{
			// Time accumulates even when not reloading; only the reset in Fire gives it meaning.
			m_reloadTime += delta;
			if (!m_reloading)
			{
				return;
			}
			// продолжается ли перезарядка?
			RangedWeaponSettings settings = m_playerNode.GetLink(m_currentWeapon).WeaponSettings as RangedWeaponSettings;
			if (m_reloadTime > settings.ReloadTime)
			{
				// заряжаем оружие
				m_reloading = false;
				settings.CurrentAmmo = settings.Ammo;
			}
		}

		/// <summary>
		/// Обновить анимацию головы
		/// </summary>
		public void UpdateHeadSkinning()
		{
			Matrix[] headOldWorld = m_headNode.Model.AnimationPlayer.GetWorldTransforms();
			Matrix[] headSkin = m_headNode.Model.AnimationPlayer.GetSkinTransforms();
			Matrix[] charWorld = m_playerNode.Model.AnimationPlayer.GetWorldTransforms();
			for (int i = 0; i < headSkin.Length; i++)
			{
				// Head skin entry i matches head bone name i + 1, so the first name is skipped.
				// Each name must exist among the body's bones, or the dictionary lookup throws.
				string boneName = m_headNode.Model.SkinningData.BoneNames[i + 1];
				int charBone = m_playerNode.Model.SkinningData.BoneIndices[boneName];
				headOldWorld[i] = charWorld[charBone];
				// The head copies the body's world transforms for same-named bones, so it follows
				// the body animation without its own player.
				headSkin[i] = m_headNode.Model.SkinningData.InverseBindPose[i] * headOldWorld[i];
			}
			m_headNode.Position = headOldWorld[0].Translation;
		}

		public void Update(float delta)
		{
			// Runs before the death check so the head keeps following the body after death.
			UpdateHeadSkinning();
			if (m_dead)
			{
				return;
			}
			m_fireTime += delta;

			// проерка перезарядки
			ProcessReload(delta);
			// проверка смены оружия
			ProcessWeaponChange(delta);

			// если есть направление ходьбы - задаём его и расчитываем положения ног и корпуса
			if (m_direction != Vector3.Zero)
			{
				m_playerNode.StartMove(-m_direction, false);
				// The stand weight is cleared, then set again below only while the stand blend is
				// fading out.
				m_playerNode.Model.AnimationPlayer.AnimationBlender.BlendData[4].BlendWeight = 0.0f;

				// задание блендинга бега
				UpdateBlendingData(delta);

				if (m_standBlend > 0.0f)
				{
					// m_standBlend falls towards 0 while running. Run weights are scaled by (1 -
					// m_standBlend) and stand takes the rest. The value may go slightly below 0 on
					// the last step.
					m_playerNode.Model.AnimationPlayer.AnimationBlender.BlendData[0].BlendWeight *= (1.0f - m_standBlend);
					m_playerNode.Model.AnimationPlayer.AnimationBlender.BlendData[1].BlendWeight *= (1.0f - m_standBlend);
					m_playerNode.Model.AnimationPlayer.AnimationBlender.BlendData[2].BlendWeight *= (1.0f - m_standBlend);
					m_playerNode.Model.AnimationPlayer.AnimationBlender.BlendData[3].BlendWeight *= (1.0f - m_standBlend);
					m_playerNode.Model.AnimationPlayer.AnimationBlender.BlendData[4].BlendWeight = 1.0f * m_standBlend;
					m_standBlend -= delta / m_settings.StandBlendTime;
				}
			}
			else
			{
				// задание нулевой скорости персонажа
				m_playerNode.EndMove();

				// если нужно - создание блендинга перехода в стоячее состояние
				if (m_standBlend < 1.0f)
				{
					// Standing runs the same fade in reverse, with m_standBlend rising to 1.
					m_playerNode.Model.AnimationPlayer.AnimationBlender.BlendData[0].BlendWeight *= (1.0f - m_standBlend);
					m_playerNode.Model.AnimationPlayer.AnimationBlender.BlendData[1].BlendWeight *= (1.0f - m_standBlend);
					m_playerNode.Model.AnimationPlayer.AnimationBlender.BlendData[2].BlendWeight *= (1.0f - m_standBlend);
					m_playerNode.Model.AnimationPlayer.AnimationBlender.BlendData[3].BlendWeight *= (1.0f - m_standBlend);
					m_playerNode.Model.AnimationPlayer.AnimationBlender.BlendData[4].BlendWeight = 1.0f * m_standBlend;
					m_standBlend += delta / m_settings.StandBlendTime;
				}

				// если нужно - создание блендинга переворота тела
				if (m_turnBlend < 1.0f)
				{
					// если уже в стоячее состояние вросли, то анимация немного медленно идёт, чтобы выглядело лучше
					bool major = m_turnBlend > 0.5f;
					if (major)
					{
						// The turn blend from 0.5 to 1 is remapped to 0 to 1. In that upper half
						// the turn weight fades out while stand and run return.
						float major_turn_blend = (m_turnBlend - 0.5f) * 2;
						m_playerNode.Model.AnimationPlayer.AnimationBlender.BlendData[0].BlendWeight *= major_turn_blend;
						m_playerNode.Model.AnimationPlayer.AnimationBlender.BlendData[1].BlendWeight *= major_turn_blend;
						m_playerNode.Model.AnimationPlayer.AnimationBlender.BlendData[2].BlendWeight *= major_turn_blend;
						m_playerNode.Model.AnimationPlayer.AnimationBlender.BlendData[3].BlendWeight *= major_turn_blend;
						m_playerNode.Model.AnimationPlayer.AnimationBlender.BlendData[4].BlendWeight = major_turn_blend;

						m_playerNode.Model.AnimationPlayer.AnimationBlender.BlendData[5].BlendWeight *= 1.0f - major_turn_blend;
					}
					else
					{
						// The turn blend from 0 to 0.5 is remapped to 0 to 1, replacing stand with
						// turn.
						float minor_turn_blend = m_turnBlend * 2;
						m_playerNode.Model.AnimationPlayer.AnimationBlender.BlendData[4].BlendWeight *= (1.0f - minor_turn_blend);
						m_playerNode.Model.AnimationPlayer.AnimationBlender.BlendData[5].BlendWeight = minor_turn_blend;
					}
					m_turnBlend += delta / m_settings.TurnBlendTime;

					// While turning in place, the legs close 20% of the gap to the torso each
					// frame.
					m_currentLegDirection = Vector3.Lerp(m_currentLegDirection, m_torsoDirection, 0.2f);
				}
				else
				{
					m_turnBlend = 1.0f;
				}
			}
		}

		public void Draw(IGameCamera camera)
		{
			if (!Config.DebugDraw)
			{
				return;
			}

			// направление перемещения
			VertexPositionColor[] vData1 = new VertexPositionColor[2]
			{
				new VertexPositionColor(PlayerNode.Position + Vector3.UnitY * 5, Color.Green),
				new VertexPositionColor(PlayerNode.Position - m_direction * 5 + Vector3.UnitY * 5, Color.Green)
			};

			// направление корпусуа к курсору
			VertexPositionColor[] vData2 = new VertexPositionColor[2]
			{
				new VertexPositionColor(PlayerNode.Position + Vector3.UnitY * 5, Color.Red),
				new VertexPositionColor(PlayerNode.Position - m_torsoDirection * 5 + Vector3.UnitY * 5, Color.Red)
			};

			// направление ног
			VertexPositionColor[] vData3 = new VertexPositionColor[2]
			{
				new VertexPositionColor(PlayerNode.Position + Vector3.UnitY * 5, Color.Yellow),
				new VertexPositionColor(PlayerNode.Position - m_legDirection * 5 + Vector3.UnitY * 5, Color.Yellow)
			};

			// текущее направление ног
			VertexPositionColor[] vData4 = new VertexPositionColor[2]
			{
				new VertexPositionColor(PlayerNode.Position + Vector3.UnitY * 5, Color.White),
				new VertexPositionColor(PlayerNode.Position - m_currentLegDirection * 5 + Vector3.UnitY * 5, Color.White)
			};

			// Each line is queued and then drawn on its own.
			PhysicsRender.DrawShape(vData1);
			PhysicsRender.Draw(camera);
			PhysicsRender.DrawShape(vData3);
			PhysicsRender.Draw(camera);
			PhysicsRender.DrawShape(vData2);
			PhysicsRender.Draw(camera);
			PhysicsRender.DrawShape(vData4);
			PhysicsRender.Draw(camera);
		}

		/// <summary>
		/// Обработка блендинга в зависимости от направления перемещения
		/// </summary>
		/// <param name="delta"></param>
		private void UpdateBlendingData(float delta)
		{
			// находим компоненту перемещения вдоль и поперёк направления персонажа и смотрим в какую сторону переместиться проще
			Vector3 characterStrafe = new Vector3(-m_currentLegDirection.Z, 0, m_currentLegDirection.X);
			// These are the components of the movement along the legs and across them. They choose
			// the mix of run and strafe clips relative to where the legs point, not the torso.
			float forward = Vector3.Dot(m_currentLegDirection, m_direction);
			float strafe = Vector3.Dot(characterStrafe, m_direction);

			m_currentBlendPose.SetupFromDirection(strafe, forward);

			if (m_needToBlend)
			{
				if (m_currentBlend < 1.0f)
				{
					// вычисляем новый бленд
					MoveBlendPose blendPose = MoveBlendPose.Lerp(ref m_oldBlendPose, ref m_currentBlendPose, 1 - m_currentBlend);
					m_playerNode.Model.AnimationPlayer.AnimationBlender.BlendData[0].BlendWeight = blendPose.ForwardWeight;
					m_playerNode.Model.AnimationPlayer.AnimationBlender.BlendData[1].BlendWeight = blendPose.StrafeRightWeight;
					m_playerNode.Model.AnimationPlayer.AnimationBlender.BlendData[2].BlendWeight = blendPose.BackwardWeight;
					m_playerNode.Model.AnimationPlayer.AnimationBlender.BlendData[3].BlendWeight = blendPose.StrafeLeftWeight;
					// продвигаем анимацию бленда
					float speed = 1.0f / m_settings.RunBlendTime;
					m_currentBlend += speed * delta;
				}
				else
				{
					// When the transition ends the blend resets, and the following frames use the
					// current pose directly.
					m_needToBlend = false;
					m_currentBlend = 0.0f;
				}
			}
			else
			{
				m_playerNode.Model.AnimationPlayer.AnimationBlender.BlendData[0].BlendWeight = m_currentBlendPose.ForwardWeight;
				m_playerNode.Model.AnimationPlayer.AnimationBlender.BlendData[1].BlendWeight = m_currentBlendPose.StrafeRightWeight;
				m_playerNode.Model.AnimationPlayer.AnimationBlender.BlendData[2].BlendWeight = m_currentBlendPose.BackwardWeight;
				m_playerNode.Model.AnimationPlayer.AnimationBlender.BlendData[3].BlendWeight = m_currentBlendPose.StrafeLeftWeight;
			}
		}
	}
}
