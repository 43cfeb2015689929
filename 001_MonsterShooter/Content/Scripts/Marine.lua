-- Marine (character): runs towards the closest enemy within SearchRadius1, or the enemy
-- base, and fires when the target is within SearchRadius2.
local node = this
node:SetupCollisionSphere(0.5, Vector3.Zero)

function Initialize()
	local move = FSMState("Move")
	local fire = FSMState("Fire")
	local dead = FSMState("Dead")
	local remove = FSMState("Remove")

	local die = FSMTransition(dead)
	die.Conditions:Add(ConditionNotAlive(node))
	die.Actions:Add(ActionCharacterStop(node, true))

	move.Actions:Add(ActionCharacterSearchForTarget(node, RadiusType.SearchRadius1))
	move.Actions:Add(ActionCharacterMoveToTarget(node))
	local close = FSMTransition(fire)
	close.Conditions:Add(ConditionTargetExist())
	close.Conditions:Add(ConditionTargetInSearchRadius(node, RadiusType.SearchRadius2))
	move.Transitions:Add(die)
	move.Transitions:Add(close)

	fire.Actions:Add(ActionCharacterSearchForTarget(node, RadiusType.SearchRadius2))
	fire.Actions:Add(ActionCharacterStop(node, true))
	fire.Actions:Add(ActionCharacterFireToTarget(node, 0))
	local lost = FSMTransition(move)
	lost.Conditions:Add(ConditionNot(ConditionTargetExist()))
	local far = FSMTransition(move)
	far.Conditions:Add(ConditionNot(ConditionTargetInSearchRadius(node, RadiusType.SearchRadius2)))
	fire.Transitions:Add(die)
	fire.Transitions:Add(lost)
	fire.Transitions:Add(far)

	local fallen = FSMTransition(remove)
	fallen.Conditions:Add(ConditionTimer(1))
	dead.Transitions:Add(fallen)

	remove.Actions:Add(ActionDeleteNode(node))

	node.FSM:AddState(move)
end

function Update()
end
