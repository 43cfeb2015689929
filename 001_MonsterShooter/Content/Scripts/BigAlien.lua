-- Big alien (support): marches with the pack and gives the damage-reduce perk to the same-army
-- monsters within SearchRadius3 (ActionSupport; the supporter itself carries the aura perk).
-- It claws what stands in front of it and stomps every enemy within SearchRadius2; when it dies
-- it bursts (its explosive "Blast" link), drops coins and is removed.
local node = this

-- The FSM helpers (state, transition, go) stand beside this file.
dofile(debug.getinfo(1, "S").source:match("^@(.*[/\\])") .. "FSMHelpers.lua")

function Initialize()
    node:SetupCollisionSphere(0.9, Vector3(0, 0, 0))
    local anim = node.Model.AnimationPlayer
    local support = ActionSupport(node, RadiusType.SearchRadius3, "P_DamageReduce", "P_SupportAura")

    local walk = state("Move", { support, ActionSearchForTarget(node, 0.5), ActionMoveToTarget(node) })
    local fight = state("Fight", {
        support,
        ActionTurnToTarget(node),
        ActionAttackMelee2(node, "Claw"),
        ActionDamageAllEnemiesInRange(node, "Stomp", RadiusType.SearchRadius2) })
    local dying = state("Dying", {})
    local gone = state("Gone", { ActionDeleteNode(node) })

    local die = {
        ActionStopMovement(node),
        ActionExplode(node, "Blast", true),
        ActionStopAllAnimations(anim),
        ActionStartAnimation(anim, "Death", 1, LoopType.None, PlaybackType.Forward),
        ActionDropMoney(node, "ID_GoldCoin", "ID_SilverCoin", "ID_BronzeCoin") }
    go(walk, dying, { ConditionNotAlive(node) }, die)
    go(fight, dying, { ConditionNotAlive(node) }, die)
    go(walk, fight, { ConditionTargetExist(), ConditionTargetInSearchRadius(node, RadiusType.SearchRadius2) }, {
        ActionStopMovement(node),
        ActionStartAdditiveAnimation(anim, "Attack", 1, LoopType.Cycle, PlaybackType.Forward) })
    go(fight, walk, { ConditionNot(ConditionTargetInSearchRadius(node, RadiusType.SearchRadius2, 1)) }, {
        ActionCrossfadeToAnimation(anim, "Walk", 0.3, 1, LoopType.Cycle, PlaybackType.Forward) })
    go(dying, gone, { ConditionTimer(1.5) }, {})

    node.FSM:AddState(walk)
end

function Update()
end
