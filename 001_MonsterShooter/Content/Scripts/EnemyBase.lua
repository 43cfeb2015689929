-- Enemy base (hive): dormant until a human comes within SearchRadius1. Awake, it pulses and
-- breeds defenders around itself (two waves per pulse, restarted now and then), spits from its
-- two glands at the closest human and lobs spores at the field halfway to the player base (the
-- map node "PlayerBase"). Destroyed, it leaves a gold coin and is removed, which wins the level.
local node = this

-- The FSM helpers (state, transition, go) stand beside this file.
dofile(debug.getinfo(1, "S").source:match("^@(.*[/\\])") .. "FSMHelpers.lua")

function Initialize()
    -- The body sits at the node minus the box corner, so a half-extents offset centres the box.
    node:SetupCollisionBox(Vector3(6, 5, 6), Vector3(3, 2.5, 3))
    local anim = node.Model.AnimationPlayer

    local p = node.Position
    local q = Vector3(p.X, p.Y, p.Z - 80)
    local home = node.SceneGraph:FindByName("PlayerBase")
    if home ~= nil then
        q = home.Position
    end
    node.FSM.Variables:Add("Common.TargetPoint", Vector3((p.X + q.X) / 2, p.Y, (p.Z + q.Z) / 2))

    local breed = ActionSpawnMonsters(node, 6, 2, 2, 2, 8, "Pulse")
    breed.MonsterIDs:Add("ID_Alien")
    local glands = ActionFireToTargetFromMultipleWeapons(node)
    glands:AddWeaponLink("SporeLeft", "Attack", 1, 4)
    glands:AddWeaponLink("SporeRight", "Attack", 1, 4)
    local pulse = ActionStartAnimation(anim, "Pulse", 1, LoopType.Cycle, PlaybackType.Forward)

    local dormant = state("Idle", { ActionSearchForTarget(node, 0.5) })
    local awake = state("Fight", { ActionSearchForTarget(node, 0.5), breed, glands, ActionFireToPoint(node, "Mortar", 4) })
    local dying = state("Dying", { ActionScaleNode(node, Vector3(1, 0.3, 1), 1) })
    local gone = state("Gone", { ActionDeleteNode(node) })

    local die = {
        ActionStopAllAnimations(anim),
        ActionCreateEntity(node, "ID_GoldCoin"),
        ActionPlaySound(node, "S_BigExplosion", false) }
    go(dormant, dying, { ConditionNotAlive(node) }, die)
    go(awake, dying, { ConditionNotAlive(node) }, die)
    go(dormant, awake, { ConditionTargetExist() }, { pulse, ActionPlaySound(node, "S_AlienBorn", false) })
    go(awake, dormant, { ConditionNot(ConditionTargetExist()), ConditionTimer(5) }, {})
    -- Now and then, picked at random: a new pulse (two more waves) or a roar.
    local again = FSMRandomTransition()
    again.Transitions:Add(transition(awake, { ConditionTimer(15) }, { pulse }))
    again.Transitions:Add(transition(awake, { ConditionTimer(15) }, { ActionPlaySound(node, "S_AlienBorn", false) }))
    awake.Transitions:Add(again)
    go(dying, gone, { ConditionTimer(1) }, {})

    node.FSM:AddState(dormant)
end

function Update()
end
