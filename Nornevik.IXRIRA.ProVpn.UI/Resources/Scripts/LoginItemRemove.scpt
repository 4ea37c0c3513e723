-- Removes the login item of the application named by the first argument.
on run argv
	set appName to item 1 of argv
	tell application "System Events"
		if exists login item appName then
			delete login item appName
		end if
	end tell
end run
