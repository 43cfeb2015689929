-- Energy cell: engineers (up to 3 at a time) drain its health into crystals; removed when empty.
local node = this
node:SetupCollisionBox(node.EntitySettings.MaxScale, Vector3.Zero)

function Initialize()
	local init = FSMState("Init")
	local full = FSMState("Full")
	local empty = FSMState("Empty")

	init.Actions:Add(ActionInitCrystal(node, 3))
	init.Transitions:Add(FSMTransition(full))

	local drained = FSMTransition(empty)
	drained.Conditions:Add(ConditionNotAlive(node))
	full.Transitions:Add(drained)

	empty.Actions:Add(ActionDeleteNode(node))

	node.FSM:AddState(init)
end

function Update()
end
