-- Prints 1 when the application named by the first argument is a login item, else 0.
on run argv
	set appName to item 1 of argv
	tell application "System Events"
		if exists login item appName then
			return "1"
		end if
	end tell
	return "0"
end run
