-- Spitter (ranged alien): closes in to SearchRadius2, stops and turns (head bone and body) until
-- the socket of its "Spit" link points at the target, then spits. A dead spitter plays its death
-- clip, drops coins and is removed.
local node = this

-- The FSM helpers (state, transition, go) stand beside this file.
dofile(debug.getinfo(1, "S").source:match("^@(.*[/\\])") .. "FSMHelpers.lua")

function Initialize()
    node:SetupCollisionSphere(0.5, Vector3(0, 0, 0))
    local anim = node.Model.AnimationPlayer
    local ended = ConditionCheckForAnimationsEnd(anim)
    ended.AnimationNames:Add("Death")

    local idle = state("Idle", { ActionSearchForTarget(node, 0.3) })
    local chase = state("Move", { ActionSearchForTarget(node, 0.5), ActionMoveToTarget(node) })
    local aim = state("Aim", {
        ActionTurnToTarget(node),
        ActionControlBone(node, "Head", Vector3(0, 0, 1), 1, "TurnLeft", "TurnRight", 0.7) })
    local spit = state("Fight", { ActionTurnToTarget(node), ActionFireToTarget(node, "Spit", 1.2) })
    local dying = state("Dying", { ActionDeathPush(node) })
    local gone = state("Gone", { ActionDeleteNode(node) })

    local die = {
        ActionStopMovement(node),
        ActionStopAllAnimations(anim),
        ActionStartAnimation(anim, "Death", 1, LoopType.None, PlaybackType.Forward),
        ActionDropMoney(node, "ID_GoldCoin", "ID_SilverCoin", "ID_BronzeCoin") }
    local stand = ActionCrossfadeToAnimation(anim, "Stand", 0.2, 1, LoopType.Cycle, PlaybackType.Forward)
    local run = ActionCrossfadeToAnimation(anim, "Walk", 0.2, 1, LoopType.Cycle, PlaybackType.Forward)
    local inRange = ConditionTargetInSearchRadius(node, RadiusType.SearchRadius2)
    local outOfRange = ConditionNot(ConditionTargetInSearchRadius(node, RadiusType.SearchRadius2, 2))
    local lost = ConditionNot(ConditionTargetExist())
    for _, from in ipairs({ idle, chase, aim, spit }) do
        go(from, dying, { ConditionNotAlive(node) }, die)
    end
    go(idle, chase, { ConditionTargetExist() }, { run })
    go(chase, idle, { lost }, { ActionStopMovement(node), stand })
    go(chase, aim, { inRange }, { ActionStopMovement(node), stand })
    go(aim, idle, { lost }, {})
    go(aim, chase, { outOfRange }, { run })
    go(aim, spit, { ConditionTargetInFireAngle(node, "Spit") }, {
        ActionStartBlendedAnimation(anim, "Attack", 1, 1, LoopType.Cycle, PlaybackType.Forward) })
    go(spit, idle, { lost }, { stand })
    go(spit, chase, { outOfRange }, { run })
    go(spit, aim, { ConditionNot(ConditionTargetInFireAngle(node, "Spit")) }, { stand })
    go(dying, gone, { ended, ConditionTimer(0.5) }, {})

    node.FSM:AddState(idle)
end

function Update()
end
