-- Alien: walks to the closest enemy (SearchRadius1), bites it when within SearchRadius2,
-- may drop coins when killed.
local node = this
node:SetupCollisionBox(node.EntitySettings.MaxScale, Vector3.Zero)

function Initialize()
	local hunt = FSMState("Hunt")
	local attack = FSMState("Attack")
	local dead = FSMState("Dead")

	local die = FSMTransition(dead)
	die.Conditions:Add(ConditionNotAlive(node))
	die.Actions:Add(ActionStopMovement(node))
	die.Actions:Add(ActionDropMoney(node, "ID_GoldCoin", "ID_SilverCoin", "ID_BronzeCoin"))

	hunt.Actions:Add(ActionSearchForTarget(node, 0.5))
	hunt.Actions:Add(ActionMoveToTarget(node))
	local close = FSMTransition(attack)
	close.Conditions:Add(ConditionTargetExist())
	close.Conditions:Add(ConditionTargetInSearchRadius(node, RadiusType.SearchRadius2))
	hunt.Transitions:Add(die)
	hunt.Transitions:Add(close)

	attack.Actions:Add(ActionStopMovement(node))
	attack.Actions:Add(ActionTurnToTarget(node))
	attack.Actions:Add(ActionAttackMelee2(node, "Claw"))
	local lost = FSMTransition(hunt)
	lost.Conditions:Add(ConditionNot(ConditionTargetExist()))
	local far = FSMTransition(hunt)
	far.Conditions:Add(ConditionNot(ConditionTargetInSearchRadius(node, RadiusType.SearchRadius2)))
	attack.Transitions:Add(die)
	attack.Transitions:Add(lost)
	attack.Transitions:Add(far)

	dead.Actions:Add(ActionDeleteNode(node))

	node.FSM:AddState(hunt)
end

function Update()
end
