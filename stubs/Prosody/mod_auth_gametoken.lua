-- The game's logins (see prosody.cfg.lua): the user name is the game's numeric user id, the
-- password the session token that the game server issued. Any numeric user with a non-empty
-- token gets in; accounts are not stored.
local new_sasl = require "util.sasl".new;

local provider = {};

local function valid(username, password)
	return username ~= nil and username:match("^%d+$") ~= nil and password ~= nil and #password > 0;
end

function provider.test_password(username, password)
	return valid(username, password);
end

function provider.user_exists(username)
	return username ~= nil and username:match("^%d+$") ~= nil;
end

function provider.get_password(username)
	return nil, "Passwords are session tokens, not stored";
end

function provider.set_password(username, password)
	return nil, "Passwords are session tokens, not stored";
end

function provider.create_user(username, password)
	return nil, "Accounts are the game's, not made here";
end

function provider.delete_user(username)
	return nil, "Accounts are the game's";
end

function provider.users()
	return function() return nil; end;
end

function provider.get_sasl_handler()
	return new_sasl(module.host, {
		plain_test = function(sasl, username, password, realm)
			return valid(username, password), true;
		end;
	});
end

module:provides("auth", provider);
