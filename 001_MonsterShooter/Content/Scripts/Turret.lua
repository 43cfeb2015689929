-- Turret: shows the guns its TurretUpgrade level allows (one gun, two guns, cannon, rocket pod),
-- turns to the closest enemy in SearchRadius1, aims its "Spine" bone and fires the shown guns;
-- idle, it centres the bone again. Destroyed, its rocket pod is lost and the guns fall off.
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
    node:SetupCollisionSphere(1, Vector3(0, 0, 0))
    for _, name in ipairs({ "Gun1", "Gun2L", "Gun2R", "Gun3", "Gun4" }) do
        local gun = node:FindLink(name)
        if gun ~= nil then
            gun:SetupCollisionBox(Vector3(0.3, 0.3, 1), Vector3(0, 0, 0))
        end
    end

    local guns = ActionHumanTurretCheckWeapons(node, "Gun1", "Gun2L", "Gun2R", "Gun3", "Gun4")
    local idle = state("Idle", { guns, ActionSearchForTarget(node), ActionCenterBone(node, "Spine", Vector3(0, 0, 1)) })
    local fire = state("Fight", {
        guns,
        ActionSearchForTarget(node),
        ActionTurnToTarget(node),
        ActionAimBone(node, "Spine", AimAxis.Y, "Gun1"),
        ActionHumanTurretFire(node, 1.5) })
    local dying = state("Dying", {})
    local gone = state("Gone", { ActionDeleteNode(node) })

    local die = { ActionRemoveWeapon(node, "Gun4"), ActionDropWeapons(node), ActionPlaySound(node, "S_SmallExplosion", false) }
    go(idle, dying, { ConditionNotAlive(node) }, die)
    go(fire, dying, { ConditionNotAlive(node) }, die)
    go(idle, fire, { ConditionTargetExist() }, {})
    go(fire, idle, { ConditionNot(ConditionTargetExist()) }, {})
    go(dying, gone, { ConditionTimer(2) }, {})

    node.FSM:AddState(idle)
end

function Update()
end
