-- Alien (melee): its SearchRadius1 covers the field, so it always finds the closest human or the
-- player base; it runs there, turns to it and bites with its claw inside SearchRadius2. A dead
-- alien plays its death clip, drops coins and is removed.
local node = this

-- The FSM helpers (state, transition, go) stand beside this file.
dofile(debug.getinfo(1, "S").source:match("^@(.*[/\\])") .. "FSMHelpers.lua")

function Initialize()
    node:SetupCollisionSphere(0.5, Vector3(0, 0, 0))
    local anim = node.Model.AnimationPlayer

    local bite = ActionAttackMelee(node, "Claw", 1, "TurnLeft", "TurnRight", "Stand", 1)
    bite:AddAttackAnim("Attack", 0.1, 1)
    local look = ActionCrossfadeToRandomAnimation(anim)
    look:AddCrossfade("Stand", 0.3, 1, LoopType.Cycle, PlaybackType.Forward)
    look:AddCrossfade("TurnLeft", 0.3, 1)
    local ended = ConditionCheckForAnimationsEnd(anim)
    ended.AnimationNames:Add("Death")

    local idle = state("Idle", { ActionSearchForTarget(node, 0.3) })
    local chase = state("Move", { ActionSearchForTarget(node, 0.5), ActionMoveToTarget(node) })
    local fight = state("Fight", { bite })
    local dying = state("Dying", { ActionDeathPush(node) })
    local gone = state("Gone", { ActionDeleteNode(node) })

    local run = ActionCrossfadeToAnimation(anim, "Walk", 0.2, 1, LoopType.Cycle, PlaybackType.Forward)
    local die = {
        ActionStopMovement(node),
        ActionStopAllAnimations(anim),
        ActionStartAnimation(anim, "Death", 1, LoopType.None, PlaybackType.Forward),
        ActionDropMoney(node, "ID_GoldCoin", "ID_SilverCoin", "ID_BronzeCoin") }
    for _, from in ipairs({ idle, chase, fight }) do
        go(from, dying, { ConditionNotAlive(node) }, die)
    end
    go(idle, chase, { ConditionTargetExist() }, { run })
    go(chase, fight, { ConditionTargetExist(), ConditionTargetInSearchRadius(node, RadiusType.SearchRadius2) }, { ActionStopMovement(node) })
    go(chase, idle, { ConditionNot(ConditionTargetExist()) }, { ActionStopMovement(node), look })
    go(fight, idle, { ConditionNot(ConditionTargetExist()) }, { look })
    go(fight, chase, { ConditionNot(ConditionTargetInSearchRadius(node, RadiusType.SearchRadius2, 1)) }, { run })
    go(dying, gone, { ended, ConditionTimer(0.5) }, {})

    node.FSM:AddState(idle)
end

function Update()
end
