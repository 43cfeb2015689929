-- Engineer: looks for an energy cell with a free place, walks to it, binds to it and mines
-- crystals with his tool until it is empty; with no cell in reach he walks back to the player
-- base and looks again.
local node = this

-- The FSM helpers (state, transition, go) stand beside this file.
dofile(debug.getinfo(1, "S").source:match("^@(.*[/\\])") .. "FSMHelpers.lua")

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
