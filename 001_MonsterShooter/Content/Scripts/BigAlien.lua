-- Big alien (support): marches with the pack and gives the damage-reduce perk to the same-army
-- monsters within SearchRadius3 (ActionSupport; the supporter itself carries the aura perk).
-- It claws what stands in front of it and stomps every enemy within SearchRadius2; when it dies
-- it bursts (its explosive "Blast" link), drops coins and is removed.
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
