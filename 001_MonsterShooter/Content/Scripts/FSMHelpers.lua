-- FSM helpers, loaded by every entity script (dofile): a state runs its actions every frame; a
-- transition fires when all of its conditions hold and runs its actions once (transitions are
-- tried in the order added).
local function add(list, items)
    for _, item in ipairs(items) do
        list:Add(item)
    end
end

function state(name, actions)
    local s = FSMState(name)
    add(s.Actions, actions)
    return s
end

function transition(to, conditions, actions)
    local t = FSMTransition(to)
    add(t.Conditions, conditions)
    add(t.Actions, actions)
    return t
end

function go(from, to, conditions, actions)
    from.Transitions:Add(transition(to, conditions, actions))
end
