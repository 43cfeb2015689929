-- Engineer: looks for an energy cell with a free place, walks to it, binds to it and mines
-- crystals with his tool until it is empty; with no cell in reach he walks back to the player
-- base and looks again.
local node = this

-- FSM helpers: a state runs its actions every frame; a transition fires when all of its
-- conditions hold and runs its actions once (transitions are tried in the order added).
local function add(list, items)
    for _, item in ipairs(items) do
        list:Add(item)
    end
end

local function state(name, actions)
    local s = FSMState(name)
    add(s.Actions, actions)
    return s
end

local function transition(to, conditions, actions)
    local t = FSMTransition(to)
    add(t.Conditions, conditions)
    add(t.Actions, actions)
    return t
end

local function go(from, to, conditions, actions)
    from.Transitions:Add(transition(to, conditions, actions))
end

function Initialize()
    node:SetupCollisionSphere(0.5, Vector3(0, 0, 0))

    local search = state("Idle", { ActionSearchForCrystals(node, "ID_EnergyCell") })
    local walk = state("Move", { ActionSearchForCrystals(node, "ID_EnergyCell"), ActionMoveToTarget(node) })
    local mine = state("Fight", { ActionTurnToTarget(node), ActionGrabCrystals(node, "Tool") })
    local home = state("Home", { ActionSearchForEntity(node, "ID_PlayerBase"), ActionMoveToTarget(node) })
    local dying = state("Dying", { ActionDeathPush(node) })
    local gone = state("Gone", { ActionDeleteNode(node) })

    go(search, dying, { ConditionNotAlive(node) }, { ActionStopMovement(node) })
    go(search, walk, { ConditionTargetExist() }, {})
    go(search, home, { ConditionTimer(2) }, {})

    go(walk, dying, { ConditionNotAlive(node) }, { ActionStopMovement(node) })
    go(walk, mine, { ConditionTargetExist(), ConditionTargetInRadius(node, 2.5) }, { ActionStopMovement(node), ActionBindToCrystal(node, true) })
    go(walk, search, { ConditionNot(ConditionTargetExist()) }, { ActionStopMovement(node) })

    go(mine, dying, { ConditionNotAlive(node) }, { ActionBindToCrystal(node, false) })
    go(mine, search, { ConditionNot(ConditionTargetExist()) }, { ActionBindToCrystal(node, false) })

    go(home, dying, { ConditionNotAlive(node) }, { ActionStopMovement(node) })
    go(home, search, { ConditionTargetInRadius(node, 8) }, { ActionStopMovement(node) })
    go(home, search, { ConditionTimer(3) }, { ActionStopMovement(node) })

    go(dying, gone, { ConditionTimer(1) }, {})

    node.FSM:AddState(search)
end

function Update()
end
